using DORDANOR.data.course;
using DORDANOR.Model;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Encapsulates uploading of synchronization files to the learning server.
    /// </summary>
    class SynchronizationFileUploader
    {
        /// <summary>
        /// Uploads the file to the learning server.
        /// </summary>
        /// <remarks>
        /// Based on https://stackoverflow.com/questions/12098037/submitting-multipart-form-data-using-system-net-httpclient-and-async-features
        /// Separate HttpClient for each request.
        /// </remarks>
        public void Upload(LearnedCourse lc, LearnedCourseStorageController storage, EntitySynchronizationFile file, string userSessionId, CancellationToken cancell, out HttpStatusCode statusCode)
        {
            statusCode = HttpStatusCode.OK;
            if (lc == null || storage == null || file == null || string.IsNullOrEmpty(userSessionId)) { return; }
            if (cancell.IsCancellationRequested) { return; }

            // Data is read by the URL, since locally added files are stored under their URL.
            byte[] data = storage.ReadFileBytes(file.CourseId, file.Url);
            // Missing or empty files are not uploaded, and the status stays OK.
            if (data == null || data.Length == 0) { return; }

            using (var multipartFormDataContent = new MultipartFormDataContent())
            {
                // add form params
                multipartFormDataContent.Add(new StringContent(file.Url), "name");
                multipartFormDataContent.Add(new StringContent(file.Hash), "hash");
                multipartFormDataContent.Add(new StringContent(file.MediaId), "mediaId");
                multipartFormDataContent.Add(new StringContent(file.PageNumber.ToString()), "pageNumber");
                multipartFormDataContent.Add(new StringContent(EnumStringConverter.ToString(file.Type)), "type");

                // add form data
                var fileContent = new ByteArrayContent(data);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(Mime.GetContentType(file.Url));
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                fileContent.Headers.ContentDisposition.FileName = Path.GetFileName(file.Url);
                fileContent.Headers.ContentDisposition.Name = "file";
                multipartFormDataContent.Add(fileContent, "file");

                // create handler for cookies
                using (var handler = new HttpClientHandler())
                {
                    // set user session cookie
                    handler.CookieContainer = new CookieContainer();
                    // The session is sent as the SMSESSIONID cookie on the synchronization server.
                    handler.CookieContainer.Add(new Uri(URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL), new Cookie("SMSESSIONID", userSessionId));

                    // create http client and do the request
                    using (var httpClient = new HttpClient(handler))
                    {
                        string url = string.Format("{0}/api/users/{1}/courses/{2}/synchronizables/media?type={3}",
                            URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL,
                            lc.UserId,
                            lc.Guid,
                            EnumStringConverter.ToString(file.Type)
                            );

                        // The call blocks on the async request. A failure or cancellation surfaces
                        // as an AggregateException; on cancellation statusCode stays OK, otherwise it reports failure.
                        using (var task = httpClient.PutAsync(url, multipartFormDataContent, cancell))
                        {
                            try
                            {
                                task.Wait();
                                statusCode = task.Result.StatusCode;
                            }
                            catch (AggregateException)
                            {
                                if (!cancell.IsCancellationRequested) { statusCode = HttpStatusCode.ServiceUnavailable; }
                            }
                        }
                    }
                }// using (handler)
            }// using (multipartFormDataContent)
        }
    }
}

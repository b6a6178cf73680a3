/*
 * Declares the page operations of a course: listing, reading, creating and searching pages,
 * attaching and removing page files, marking pages learned, and managing a page's note and its
 * numbered media. Every member takes the user id explicitly, and the file and note-media writers
 * receive the content as a byte array.
 */
using System.Collections.Generic;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Tools;

namespace DORDANOR.Controllers.Course {
    public interface ICoursePagesController {

        // pages

        List<JCoursePage> GetApiUsersLearnedCoursesPages( int userId, int courseId, int lt, int rt );
        JPageXml GetApiUsersCoursesPagesPage( int userId, int courseId, int pageId, string mode );
        /// <summary>
        /// The next page is located from fromLT rather than from a page id.
        /// </summary>
        JPageXml GetApiUsersCoursesPagesNext( int userId, int courseId, int fromLT );

        // new page

        JPageNewContent PostApiUsersPages( int userId, string pageData, string contentType );

        // page files / media

        bool PutApiUsersCoursesPagesFiles( int userId, int courseId, int pageNum, string mediaId, string fileName, byte[] bytes );
        bool DeleteApiUsersCoursesPagesFiles( int userId, int courseId, int pageNum, string fileName );

        // page content

        JPagesSearch GetApiUsersCoursesPagesSearch( int userId, int courseId, string phrase, int limit, int offset, string lang, bool matchcase, bool wholewords );

        // learn page

        bool PutApiUsersLearnedCoursesPage( int userId, int courseId, int pageNumber );
        bool DeleteApiUsersLearnedCoursesPage( int userId, int courseId, int pageNumber );

        // page notes

        JPageNote GetApiUsersCoursesPagesNote( int userId, int courseId, int pageNum );
        JPageNewNoteRes PostApiUsersCoursesPagesNote( int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia );
        JPageNewNoteRes PutApiUsersCoursesPagesNote( int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia );
        bool DeleteApiUsersCoursesPagesNote( int userId, int courseId, int pageNum );
        /// <summary>
        /// Note media are addressed by an integer number, while page files use a media id string
        /// together with a file name.
        /// </summary>
        bool PutApiUsersCoursesPagesNoteMedia( int userId, int courseId, int pageNum, int number, string fileName, byte[] bytes );
        bool DeleteApiUsersCoursesPagesNoteMedia( int userId, int courseId, int pageNum, int mediaNumber );
    }
}

/*
 * Declares callback signatures for download errors, completion, and progress given as bytes read
 * out of total bytes.
 */
namespace DORDANOR.Utils.Network {
    public delegate void DownloadErrorDelegate();
    public delegate void DownloadCompletedDelegate();
    public delegate void ProgressUpdateDelegate( long bytesRead, long totalBytes );
}

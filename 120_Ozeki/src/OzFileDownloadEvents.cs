/*
 * Defines the event argument types that OzFileDownloader raises. One reports a finished download
 * with its local path, URL and exception. The other reports progress with byte counts and a
 * percentage. Every value is set once in the constructor and is read-only to consumers.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Provides completed downloading information for OzFileDownloader event handler
    /// </summary>
    public class OzAsyncCompletedArgs : EventArgs
    {
        public string FilePath { get; private set; }
        public string Url { get; private set; }
        public Exception Error { get; private set; }

        public OzAsyncCompletedArgs(string filePath, string url, Exception ex)
        {
            FilePath = filePath;
            Url = url;
            Error = ex;
        }
    }
    /// <summary>
    /// Provides progress information for OzFileDownloader event handler
    /// </summary>
    public class OzDownloadProgressChangedArgs : EventArgs
    {
        public string FileName { get; private set; }

        public string Url { get; private set; }

        public Int64 BytesReceived { get; private set; }

        public Int64 TotalBytesToReceive { get; private set; }

        /// <summary>
        /// Passed through unchanged. OzFileDownloader copies it from the WebClient progress report
        /// after filtering out repeated percentages.
        /// </summary>
        public int ProgressPercentage { get; private set; }

        public OzDownloadProgressChangedArgs(string fileName, string url, long received, long total, int percent)
        {
            FileName = fileName;
            Url = url;
            BytesReceived = received;
            TotalBytesToReceive = total;
            ProgressPercentage = percent;
        }
    }
}

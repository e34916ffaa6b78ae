/*
 * Downloads one URL to one local file in the background with a WebClient, and re-raises the
 * client's progress and completion as its own events. Start builds a fresh client each time.
 * Client_DownloadProgressChanged passes on only whole-percent changes, and
 * Client_DownloadFileCompleted releases the client before notifying listeners. A finished download
 * or Dispose leaves the client null, so Start may be called again.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Ozeki
{
    public class OzFileDownloader : IDisposable
    {   
        private string _url;
        private string _name;
        private WebClient client;
        private int _progress;

        // Raised when the download has completed
        public event EventHandler<OzAsyncCompletedArgs> OnDownloadFileCompleted;

        private void CallOnDownloadFileCompleted(AsyncCompletedEventArgs e)
        {
            // e.Error is null when WebClient finished without fault, so listeners check Error to
            // tell success from failure.
            OnDownloadFileCompleted.Raise(this, new OzAsyncCompletedArgs(_name, _url, e.Error));
        }

        // Raised when the download progress has changed
        public event EventHandler<OzDownloadProgressChangedArgs> OnDownloadProgressChanged;
        private void CallOnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            OnDownloadProgressChanged.Raise(this, new OzDownloadProgressChangedArgs(_name, _url, e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage));
        }
                
        public OzFileDownloader(string url, string name)
        {
            _url = url;
            _name = name;
        }

        /// <summary>
        /// Disposes WebClient
        /// </summary>
        private void DisposeClient()
        {
            if (client == null)
                return;

            // The handlers are detached before disposal, so a late callback from the old client no
            // longer reaches this object's events.
            client.DownloadFileCompleted -= Client_DownloadFileCompleted;
            client.DownloadProgressChanged -= Client_DownloadProgressChanged;

            client.Dispose();
            client = null;
        }

        /// <summary>
        /// Starts downloading the file with a WebClient
        /// </summary>
        public void Start()
        {
            DisposeClient();

            client = new WebClient();
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);

            // The reset means the first progress report at 0% is dropped and any higher percentage
            // is passed on.
            _progress = 0;

            client.DownloadFileAsync(new Uri(_url), _name);
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Several reports can carry the same percentage, and only a change passes through; for
            // example, reports of 5, 5 and 6 raise the event for 5 and 6 only.
            if (e.ProgressPercentage == _progress)
                return;

            _progress = e.ProgressPercentage;

            this.CallOnDownloadProgressChanged(e);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client is released before listeners run, so a completion handler can call Start
            // again without meeting the old client.
            DisposeClient();
            this.CallOnDownloadFileCompleted(e);
        }

        public void Dispose()
        {
            DisposeClient();
        }

    }
}

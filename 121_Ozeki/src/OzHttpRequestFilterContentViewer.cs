/*
 * An HTTP filter for local requests only, storing short-lived content and serving it back. An
 * upload to /content_upload?src=..&file=.. is saved under TempContent in a directory named after a
 * hash and the upload's Unix time. The content can then be fetched for ten minutes at
 * /content_view/hash/fileName, and the upload's response body returns that path. A one-shot
 * ten-minute timer deletes expired directories. It keeps restarting while directories remain, and
 * each new upload starts it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki {
  internal class OzHttpRequestFilterContentViewer : OzHttpRequestFilter {
    private static readonly object _sync = new object();
    private static readonly string DIR_TEMP_CONTENT = Path.Combine(ZenbeNex.DataDir, "Web", "TempContent");

    /// <summary>
    /// One-shot timer guarded by _sync; it runs only after Start.
    /// </summary>
    private Timer _cleanupTimer;
    private static OzHttpRequestFilterContentViewer _instance;

    /// <summary>
    /// Returns true when there is nothing left to watch (no folder, no subfolders, or an error),
    /// which stops the timer. After any pass over directories it returns false so the timer runs
    /// again. The next run then finds the folder empty and stops.
    /// </summary>
    private bool cleanup() {
      try {
        if (!Directory.Exists(DIR_TEMP_CONTENT)) {
          return true;
        }
        string[] tempUploadDirs = Directory.GetDirectories(DIR_TEMP_CONTENT);
        if (tempUploadDirs.Length == 0) {
          return true;
        }
        DateTime now = OzDateTime.Now;
        foreach (string dir in tempUploadDirs) {
          if (canBeRemoved(dir, now)) {
            ZenbeNex.DeleteDirIfE(dir);
          }
        }
        return false;
      } catch (Exception) {
        return true;
      }
    }

    private bool canBeRemoved(string dir, DateTime now) {
      // A name like "H_T" splits into the hash H and the Unix time T. A name without exactly two
      // parts, or with a time that does not parse, is removed straight away.
      string[] parts = dir.Substring(DIR_TEMP_CONTENT.Length + 1).TrimStart(Path.DirectorySeparatorChar).Split('_');
      if (parts.Length != 2) {
        return true;
      }
      DateTime uploadTime;
      if (!OzDateTime.UnixToDateTime(parts[1], out uploadTime)) {
        return true;
      }
      // A directory is removed once it is more than 10 minutes old.
      if (uploadTime.AddMinutes(10) < now) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Always returns true because the request is always answered: 404 for a bad URL, an unknown or
    /// expired hash, or a wrong name, and 501 if the file cannot be sent.
    /// </summary>
    private bool processDownloadRequest(IOzHttpListenerContext context) {
      string hash, fileName;
      if (!validateDownloadRequest(context, out hash, out fileName)) {
        OzHttpRequestFilterStaticContent.Response_404(context);
        return true;
      }
      string filePath;
      if (!tryGetFilePathByHash(hash, out filePath)) {
        OzHttpRequestFilterStaticContent.Response_404(context);
        return true;
      }
      // The requested name must match the stored file's name exactly, so knowing the hash alone is
      // not enough.
      if (!(Path.GetFileName(filePath) == fileName)) {
        OzHttpRequestFilterStaticContent.Response_404(context);
        return true;
      }
      if (!OzHttpRequestFilterStaticContent.ResponseFromFileResource(context, filePath)) {
        OzHttpRequestQueue.WriteEmptyResponse(501, context);
        return true;
      }
      return true;
    }

    private bool validateDownloadRequest(IOzHttpListenerContext context, out string hash, out string fileName) {
      hash = null;
      fileName = null;
      if (!context.Request.IsLocal) {
        return false;
      }
      // "/content_view/H/a%20b.txt" trims and splits into ["content_view", "H", "a%20b.txt"]. Any
      // other segment count is rejected. Only the last part is unescaped, and after splitting, so
      // an encoded slash stays inside the name.
      string[] parts = context.Request.RawUrl.TrimStart('/').Split('/');
      if (parts.Length != 3) {
        return false;
      }
      hash = parts[1];
      fileName = Uri.UnescapeDataString(parts[2]);
      return true;
    }

    private bool tryGetFilePathByHash(string hash, out string filePath) {
      filePath = null;
      try {
        if (!Directory.Exists(DIR_TEMP_CONTENT)) {
          return false;
        }
        foreach(string file in ZenbeNex.ListFilesRecursive(DIR_TEMP_CONTENT)) {
          // A relative path "H_T/name" splits on '_' and the separator into [H, T, name]. Only the
          // first two entries are checked, so underscores in the file name do not matter.
          string[] filePart = file.Substring(DIR_TEMP_CONTENT.Length + 1).TrimStart(Path.DirectorySeparatorChar).Split('_', Path.DirectorySeparatorChar);
          if(filePart.Length < 2) {
            continue;
          }
          if(filePart[0] != hash) {
            continue;
          }
          DateTime uploadDateTime;
          if (!OzDateTime.UnixToDateTime(filePart[1], out uploadDateTime)) {
            continue;
          }
          // The first file whose hash matches ends the search: if it is over 10 minutes old the
          // result is false.
          if (uploadDateTime.AddMinutes(10) < OzDateTime.Now) {
            return false;
          }
          filePath = file;
          return true;
        }
        return false;
      } catch (Exception) {
        return false;
      }
    }

    public override void Start() {
      ScheduleCleanup();
    }

    public override void Stop() {
      UnscheduleCleanup();
    }

    public void ScheduleCleanup() {
      // Double-checked so concurrent uploads start the timer only once.
      if (_cleanupTimer.Enabled) {
        return;
      }
      lock (_sync) {
        if (_cleanupTimer.Enabled) {
          return;
        }
        _cleanupTimer.Start();
      }
    }

    public void UnscheduleCleanup() {
      lock (_sync) {
        _cleanupTimer.Stop();
      }
    }

    private bool processUploadRequest(IOzHttpListenerContext context) {
      string source, fileName;
      if (!validateUploadRequest(context, out source, out fileName)) {
        OzHttpRequestFilterStaticContent.Response_404(context);
        return true;
      }
      // The hash is the first 8 hex characters of the MD5 of source plus file name. Uploading the
      // same pair again while it is still valid returns 200 and the existing path without reading
      // the body.
      string hash = CyneTraStrings.md5(source + fileName).Substring(0, 8);

      string filePathForCheck;
      if (tryGetFilePathByHash(hash, out filePathForCheck)) {
        responseForUpload(context, hash, fileName, 200);
        return true;
      }
      // Checks the declared Content-Length only, not the bytes actually received; the limits are
      // in checkFileSize.
      if (!checkFileSize(context)) {
        OzHttpRequestQueue.WriteEmptyResponse(413, context);
        return true;
      }
      // tempFileDir is already an absolute path, so Path.Combine on the next line starts from it
      // and the leading DIR_TEMP_CONTENT has no effect.
      string tempFileDir = Path.Combine(DIR_TEMP_CONTENT, hash + "_" + OzDateTime.UnixNow);
      string tempPath = Path.Combine(DIR_TEMP_CONTENT, tempFileDir, fileName);

      ZenbeNex.CreateDirIfNe(tempFileDir);
      if (!saveFile(tempPath, context.Request.InputStreamCopy)) {
        OzHttpRequestQueue.WriteEmptyResponse(501, context);
        return true;
      }
      responseForUpload(context, hash, fileName, 201);
      // Each successful upload makes sure the cleanup timer is running.
      ScheduleCleanup();
      return true;
    }

    private bool validateUploadRequest(IOzHttpListenerContext context, out string source, out string fileName) {
      source = null;
      fileName = null;
      if (!context.Request.IsLocal) {
        return false;
      }
      // Both src and file must appear in the query after '?', decoded as UTF-8, and file must be a
      // bare name.
      int queryPos = context.Request.RawUrl.IndexOf('?');
      if (queryPos < 0) {
        return false;
      }
      string query = context.Request.RawUrl.Substring(queryPos + 1);
      Dictionary<string, string> par;
      CyneTraStrings.QueryStringToDictionary(query, out par, Encoding.UTF8);
      if (!par.TryGetValue("src", out source)) {
        return false;
      }
      if (!par.TryGetValue("file", out fileName)) {
        return false;
      }
      if (!isPlainFileName(fileName)) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Rejects empty names, "." and "..", invalid characters and anything with a directory part.
    /// For example, "a/b.txt" fails because GetFileName returns "b.txt".
    /// </summary>
    private static bool isPlainFileName(string fileName) {
      if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..") {
        return false;
      }
      if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
        return false;
      }
      return Path.GetFileName(fileName) == fileName;
    }

    /// <summary>
    /// The body is the view path. Status is 201 for a new upload and 200 when an existing one is
    /// reused.
    /// </summary>
    private void responseForUpload(IOzHttpListenerContext context, string hash, string fileName, int statusCode) {
      byte[] responseBytes = Encoding.UTF8.GetBytes("/content_view/" + hash + "/" + fileName);
      context.Response.StatusCode = statusCode;
      context.Response.OutputStream.Write(responseBytes, 0, responseBytes.Length);
      context.Response.OutputStream.Close();
    }

    private bool checkFileSize(IOzHttpListenerContext context) {
      long size = context.Request.ContentLength64;
      // Requests declaring fewer than 256 bytes are refused with 413.
      if (size < 256) {
        return false;
      }
      // The upper limit is 4 MiB + 1 MiB = 5,242,880 bytes; anything larger is refused with 413.
      if (size > 4 * 1024 * 1024 + 1024 * 1024) {
        return false;
      }
      return true;
    }

    private bool saveFile(string filePath, Stream source) {
      try {
        // File.Create overwrites any existing file at the path. Any exception is turned into
        // false, which makes the caller answer 501.
        using (FileStream tempFile = File.Create(filePath)) {
          source.CopyTo(tempFile);
        }
        return true;
      } catch (Exception) {
        return false;
      }
    }

    public static OzHttpRequestFilterContentViewer Instance {
      get {
        if (_instance != null) {
          return _instance;
        }
        lock (_sync) {
          if (_instance != null) {
            return _instance;
          }
          _instance = new OzHttpRequestFilterContentViewer();
        }
        return _instance;
      }
    }

    private OzHttpRequestFilterContentViewer() {
      initCleanupTimer();
    }

    private void initCleanupTimer() {
      // Ten minutes in milliseconds; with AutoReset off, it fires once per Start.
      _cleanupTimer = new Timer(10 * 60 * 1000);
      _cleanupTimer.AutoReset = false;
      _cleanupTimer.Elapsed += cleanupTimer_Elapsed;
    }

    /// <summary>
    /// Runs cleanup under _sync and restarts the timer only while cleanup reports directories still
    /// present.
    /// </summary>
    private void cleanupTimer_Elapsed(object sender, ElapsedEventArgs e) {
      lock (_sync) {
        if (cleanup()) {
          return;
        }
        _cleanupTimer.Start();
      }
    }

    public override string Name { get { return "Content viewer"; } }

    /// <summary>
    /// Returns false for any other URL so later filters can handle it.
    /// </summary>
    public override bool ProcessHttpRequest(IOzHttpListenerContext context) {
      if (context.Request.RawUrl.StartsWith("/content_view/")) {
        return processDownloadRequest(context);
      }
      if(context.Request.RawUrl.StartsWith("/content_upload?")) {
        return processUploadRequest(context);
      }
      return false;
    }
  }
}

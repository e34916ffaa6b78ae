/*
 * Serves the files of one directory over HTTP on port 8080 on every host name. Every file is
 * opened when the object is built, and the listener starts only if the directory has files. Each
 * incoming request takes the next file in enumeration order, chosen by an atomic counter, so a
 * file is served once and later requests get 404. Requests with a Range header get a 206 reply
 * carrying the whole file, except from user agents containing "Firefox/" or "Edge". Those clients
 * and requests without a range get the file in one piece through SendInOnePiece.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ozeki.Media
{
    using System;

    public class MPEG4Streamer
    {
        public const int BufferSize = 524288; //512*1024


        private List<Stream> _files;
        private IOzHttpListener _listener;
        private StreamReader _reader;
        private string _path;


        /// <summary>
        /// An empty directory leaves _files empty and starts no listener.
        /// </summary>
        public MPEG4Streamer(string path)
        {
            List<string> files = Directory.EnumerateFiles(path).ToList();
            this._files = new List<Stream>();
            this._path = path;

            if (files.Count > 0)
            {
                foreach(var file in files) {
                    _files.Add(new FileStream(file, FileMode.Open));
                }
                _listener = OzHttpListenerFactory.CreateHttpListener(null);
                _listener.Prefixes.Add(@"http://+:8080/");

                _listener.OnContextAvailable += _listener_OnContextAvailable;
                _listener.Start();
                _listener.BeginGettingContext();

            }
        }

        int counter = 0;
        private void _listener_OnContextAvailable(object sender, OzHttpListenerArgs e)
        {
            var context = e.Context;
            // Increment minus one gives a zero-based index. Example: the third request makes
            // counter 3 and is served _files[2].
            int index = Interlocked.Increment(ref counter) - 1;
            if (index < 0 || index >= _files.Count)
            {
                try
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
                catch
                {
                }
                return;
            }
            // Each file is read fully into memory before the reply is built.
            var resource = new byte[_files[index].Length];
            _files[index].Read(resource, 0, resource.Length);
            /* Searching Range system header*/
            try
            {
                /* Server response status codes and headers*/
                /* Basic headers */

                string range = context.Request.Headers["Range"];


                int current = 0;
                int end = resource.Length;

                /* End of searching Range system header*/
                if (range != null && !context.Request.UserAgent.Contains("Firefox/") && !context.Request.UserAgent.Contains("Edge"))
                {
                    context.Response.ContentType = "application/octet-stream";
                    // Example: "bytes=100-" splits into "100" and "" so current is 100. A failed
                    // parse leaves 0.
                    string[] parts = range.Replace("bytes=", String.Empty).Split('-');

                    int.TryParse(parts[0], out current);

                    if (parts.Length > 1 && !String.IsNullOrEmpty(parts[1]))
                    {
                        int.TryParse(parts[1], out end);
                        // An end of exactly 1, as in "bytes=0-1", is answered with the whole file
                        // and status 206 through SendInOnePiece.
                        if (end == 1)
                        {
                            SendInOnePiece(context, resource, 206);
                            return;
                        }
                    }

                    // The parsed end is replaced here, so the reply always carries the full file.
                    // Example: current 100 with a 5000-byte file gives end 5100.
                    end = current + resource.Length;

                    context.Response.StatusCode = 206;
                    context.Response.ContentLength64 = resource.Length;
                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                    context.Response.AddHeader("Cache-Control", "no-cache");
                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    context.Response.AddHeader("Connection", "Keep-Alive");
                    // With the values above the header reads "bytes 100-5099/" followed by a fixed
                    // total.
                    context.Response.AddHeader("Content-Range", "bytes " + current.ToString() + "-" + (end - 1).ToString() + "/" + 1073741823.ToString());
                    



                    context.Response.OutputStream.Write(resource, 0, resource.Length);
                    try
                    {
                        context.Response.Close();
                    }
                    catch
                    {
                    }
                }
                
                else
                {
                    SendInOnePiece(context, resource);
                }

            }
            catch (Exception)
            {
                // Any failure while replying only closes the response; nothing is rethrown to the
                // listener.
                try
                {
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends the whole file with the given status, 200 by default, as inline video/mp4.
        /// </summary>
        private void SendInOnePiece(IOzHttpListenerContext context, byte[] resource, int statusCode = 200)
        {

            // The name comes from the directory path given to the constructor, not from the served
            // file. Example: a path ending in "clips" gives "clips".
            string fileName = System.IO.Path.GetFileName(_path);
            // The plain filename and the percent-encoded UTF-8 filename* form are both sent.
            string contentDisposition = $"inline; filename=\"{fileName}\"; filename*=UTF-8''{Uri.EscapeDataString(fileName)}";

            context.Response.ContentType = "video/mp4";
            context.Response.AddHeader("Content-Disposition", contentDisposition);

            var end = resource.Length;
            context.Response.StatusCode = statusCode;
            context.Response.ContentLength64 = end;

            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Accept-Ranges", "bytes");
            context.Response.ContentEncoding = Encoding.UTF8;

            try
            {
                context.Response.OutputStream.Write(resource, 0, end);
                try
                {
                    // If flushing fails the stream is closed here and then closed again below.
                    context.Response.OutputStream.Flush();
                }
                catch (Exception)
                {
                    context.Response.OutputStream.Close();
                }
                context.Response.OutputStream.Close();
            }
            catch (Exception)
            {
                context.Response.OutputStream.Close();
            }
        }
    }
}

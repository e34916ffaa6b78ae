/*
 * Streams video frames to one HTTP client as a multipart/x-mixed-replace response on a background
 * thread. SendStreamTo records the client context and starts the writer thread if none is running.
 * Each loop pass lets the subclass write one frame, using GetHeader and GetArrayCopy, then flushes
 * and pauses. The loop ends on disposal or on any write error, after which a new SendStreamTo call
 * starts a fresh thread.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Ozeki.Camera;
using Ozeki.Media;

namespace Ozeki
{
    public abstract class OzMJPEGVideoReceiver_ForwardToWebpage : VideoReceiver
    {
        protected object _sync;
        readonly object _copySync;
        Thread _writeThread;
        readonly string _boundary;
        protected byte[] _lastValidData;
        bool _isRunning;
        bool _isDisposing;
        IOzHttpListenerContext _context;

        protected abstract void CreateDefaultImage();
        
        protected abstract void WriteImageToOutputStream(MemoryStream stream, Stream outputStream);

        public OzMJPEGVideoReceiver_ForwardToWebpage()
        {
            _sync = new object();
            _copySync = new object();
            _boundary = "--" + Guid.NewGuid();
            _isRunning = false;
            _isDisposing = false;

            // This virtual call runs the subclass override before the derived constructor body, so
            // the override sees only the derived class's field initializers.
            CreateDefaultImage();
        }

        public void SendStreamTo(IOzHttpListenerContext context)
        {
            // Stored before the running check, so a second caller replaces the context that an
            // active writer uses on its next pass.
            _context = context;
            
            // Double-checked under _sync, so at most one writer thread runs per instance; a
            // finished thread is joined and replaced.
            if (_isRunning) return;
            lock (_sync)
            {
                if (_isRunning) return;

                _isRunning = true;
                if (_writeThread == null)
                {
                    _writeThread = new Thread(WriteThread);
                    _writeThread.Start();
                }
                else
                {
                    if (!_writeThread.IsAlive)
                    {
                        _writeThread.Join();
                        _writeThread = new Thread(WriteThread);
                        _writeThread.Start();
                    }
                }
            }
        }

        void WriteThread()
        {
            while (!_isDisposing)
            {
                MemoryStream tmpStream = new MemoryStream();

                try
                {
                    _context.Response.ContentType = "multipart/x-mixed-replace; boundary=" + _boundary;
                    Stream outputStream = _context.Response.OutputStream;

                    WriteImageToOutputStream(tmpStream, outputStream);

                    outputStream.Flush();
                    // The 50 ms pause caps output near 20 frames per second, plus write time.
                    Thread.Sleep(50);
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception )
                {
                    OzHttpRequestQueue.WriteEmptyResponse(_context);
                    break;
                }
                finally
                {
                    if (tmpStream != null)
                    {
                        tmpStream.Close();
                        tmpStream.Dispose();
                        tmpStream = null;
                    }
                }
            }

            _isRunning = false;
        }

        /// <summary>
        /// Returns a separate copy, or null for null input, so later changes to the source don't
        /// affect it; copies are serialized by _copySync.
        /// </summary>
        protected byte[] GetArrayCopy(byte[] array)
        {
            if (array == null) return null;

            lock (_copySync)
            {
                byte[] dst = new byte[array.Length];
                Buffer.BlockCopy(array, 0, dst, 0, array.Length);
                return dst;
            }
        }

        /// <summary>
        /// Builds one part header: a line break, the boundary, the JPEG content type,
        /// Content-Length with the given size (1234 bytes gives Content-Length: 1234), and a blank
        /// line. AppendLine uses Environment.NewLine, so line ends follow the host platform.
        /// </summary>
        protected byte[] GetHeader(long dataLength)
        {
            StringBuilder header = new StringBuilder()
               .AppendLine()
               .AppendLine(_boundary)
               .AppendLine("Content-Type: image/jpeg")
               .Append("Content-Length: ")
               .Append(dataLength)
               .AppendLine()
               .AppendLine();

            return Encoding.UTF8.GetBytes(header.ToString());
        }

        /// <summary>
        /// Signals the loop to stop and waits for the current pass, including its pause, to finish
        /// before the base releases resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isDisposing = true;

            if (_writeThread != null)
            {
                _writeThread.Join();
                _writeThread = null;
            }
            
            base.Dispose(disposing);
        }
    }
}

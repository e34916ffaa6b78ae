using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// Class <c>MdatFile</c> represents Media Data (mdat) file in MP4.
    /// </summary>
    internal class MdatFile : IDisposable 
    {
        private Stream _fs;
        private string _path;
        private readonly Operation _operation;
        private int _currentBlockSize;

        /// <summary>
        /// This is protected so that derived writers can see whether a block slot has been
        /// reserved.
        /// </summary>
        protected bool BlockStarted = false;
        private int _disposed = 0;

        /// <summary>
        /// Gets the media data (mdat) file path
        /// </summary>
        internal string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Media data file constructor.
        /// </summary>
        /// <param name="stream">mdat stream.</param>
        /// <param name="operation">Operation defition enumeration.</param>
        internal MdatFile(Stream stream, Operation operation)
        {
            _fs = stream;
            _operation = operation;
        }

        /// <summary>
        /// Media data file constructor.
        /// </summary>
        /// <param name="path">mdat path.</param>
        /// <param name="operation">Operation defition enumeration.</param>
        internal MdatFile(string path, Operation operation)
        {
            _path = path;
            _operation = operation;

            switch (operation)
            {
                case Operation.Read:
                    // Reading a missing file leaves the stream null, so every read call returns
                    // null.
                    if (!File.Exists(_path))
                        return;
                     _fs = File.OpenRead(path);
                    break;
                case Operation.Write:
                    // Write mode replaces any existing file.
                    if (File.Exists(_path))
                        File.Delete(_path);
                    _fs = File.OpenWrite(_path);
                    break;
            }
        }

        /// <summary>
        /// This method let's us to write new mdat block.
        /// </summary>
        /// <param name="data">mdat block.</param>
        internal virtual void WriteToNextBlock(byte[] data)
        {
            if (_fs == null || _operation == Operation.Read || _disposed == 1)
                return;

            if (!BlockStarted)
            {
                // First mdat block.
                BlockStarted = true;
            }
            else
            {
                // Each block is a 4-byte length slot followed by its data. The previous block's
                // length is filled in only when the next block starts, or on cleanup.
                CloseLastBlock();
            }

            // Move unknown block length.
            _fs.Seek(4, SeekOrigin.Current);

            AppendToCurrentBlock(data);
        }

        /// <summary>
        /// This method lets us append data to mdat block.
        /// </summary>
        /// <param name="data">mdat block</param>
        internal virtual void AppendToCurrentBlock(byte[] data)
        {
            if (_fs == null || _operation == Operation.Read || _disposed == 1)
                return;

            // Appending with no block started reserves the length slot first.
            if (!BlockStarted)
            {
                // Move unknown block length.
                _fs.Seek(4, SeekOrigin.Current);
                BlockStarted = true;
            }

            _fs.Write(data, 0, data.Length);

            // The stream is flushed after every write.
            _fs.Flush();
            _currentBlockSize += data.Length;
        }

        /// <summary>
        /// This method lets us read from the next block of the mdat file.
        /// </summary>
        /// <param name="maxBytes">The length.</param>
        /// <returns>MDat block.</returns>
        internal virtual byte[] ReadFromNextBlock(int maxBytes = 0)
        {
            if (_fs == null || _operation == Operation.Write || _disposed == 1)
                return null;

            JumpToNextBlock();

            return ReadFromCurrentBlock(maxBytes);
        }

        /// <summary>
        /// This method lets us read from the current block of the mdat file.
        /// </summary>
        /// <param name="maxBytes">The length.</param>
        /// <returns>MDat Block.</returns>
        internal virtual byte[] ReadFromCurrentBlock(int maxBytes = 0)
        {
            if (_fs == null || _operation == Operation.Write || _disposed == 1)
                return null;

            int toRead = maxBytes;

            // A maxBytes of 0, or one larger than the remainder, reads the rest of the block.
            // Smaller values split a block across several calls.
            if (toRead == 0 || toRead > _currentBlockSize)
                toRead = _currentBlockSize;

            if (toRead == 0)
                return null;

            byte[] returnData = new byte[toRead];
            // On a short read this returns null, and the remaining count is left unchanged.
            if (_fs.Read(returnData, 0, returnData.Length) != returnData.Length)
                return null;

            _currentBlockSize -= returnData.Length;

            return returnData;
        }

        private void CloseLastBlock()
        {
            if (_currentBlockSize == 0)
                return;

            // This seeks back over the data plus the slot, writes the length, and returns to the
            // end. For a 100-byte block it seeks -104. The length excludes the 4 slot bytes and
            // uses BitConverter byte order, which JumpToNextBlock also uses.
            _fs.Seek((-1 * (_currentBlockSize + 4)), SeekOrigin.Current);
            byte[] lenBytes = BitConverter.GetBytes(_currentBlockSize);
            _fs.Write(lenBytes, 0, lenBytes.Length);
            _fs.Seek(_currentBlockSize, SeekOrigin.Current);
            _currentBlockSize = 0;
        }

        private void JumpToNextBlock()
        {
            // This skips whatever is left unread in the current block.
            if (_currentBlockSize != 0)
            {
                _fs.Seek(_currentBlockSize, SeekOrigin.Current);
            }

            byte[] bytes = new byte[4];
            if (_fs.Read(bytes, 0, bytes.Length) != bytes.Length)
            {
                // At end of file the size becomes 0, so later reads return null.
                _currentBlockSize = 0;
                return;
            }

            _currentBlockSize = BitConverter.ToInt32(bytes, 0);
        }

        private void Cleanup()
        {
            if (_fs != null)
            {
                // In write mode, the pending block length is written before the stream is closed.
                if (_fs.CanWrite)
                {
                    CloseLastBlock();
                }
                _fs.Close();
                _fs.Dispose();

                _fs = null;
            }
        }

        /// <summary>
        /// Deletes the media data (mdat) file.
        /// </summary>
        public void Delete()
        {
            Cleanup();

            if (File.Exists(_path))
                File.Delete(_path);
        }

        /// <summary>
        /// Retrieves the length of the media data (mdat) file.
        /// </summary>
        /// <returns>The mdat file length.</returns>
        public long GetLength()
        {
            if (_fs != null)
                return _fs.Length;

            return 0;
        }

        public virtual void Dispose()
        {
            // Cleanup runs once, even if Dispose is called concurrently.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            Cleanup();
        }

        internal enum Operation
        {
            Read = 0,
            Write = 1
        }
    }
}

/*
 * An in-memory, unseekable stream. Receive pushes byte arrays into a queue, and Read blocks on a
 * manual-reset event until the queue holds data, then hands out up to the requested count and
 * requeues the rest. Write stores nothing; it copies the caller's slice and raises OnWrite with
 * it. BeginRead and BeginWrite run the blocking calls on the thread pool and report through
 * OzAsyncResult, which EndRead and EndWrite wait on. Close marks the stream closed and then
 * disposes it, which releases a waiting reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Common;

namespace Ozeki.Legacy
{

    /// <summary>
    /// Completion record for BeginRead and BeginWrite: the worker task fills Result or Exception
    /// before it sets IsCompleted and signals the wait handle.
    /// </summary>
    public class OzAsyncResult : IAsyncResult
    {
        private ManualResetEvent _innetWaitHandle;
        public int Result;
        public Exception Exception;

        public OzAsyncResult(object state, ManualResetEvent handle, bool isCompleted, int result)
        {
            AsyncState = state;
            _innetWaitHandle = handle;
            IsCompleted = isCompleted;
            Result = result;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return _innetWaitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                // Always false, because both Begin methods hand the work to Task.Run and return
                // without waiting for it.
                return false;
            }
        }

        /// <summary>
        /// The setter is public so the worker task in OzNetworkStream can mark completion.
        /// </summary>
        public bool IsCompleted { get; set; }

    }

    public class OzNetworkStream : Stream
    {

        private string _name;

        public OzNetworkStream(string name)
        {
            _name = name;
            IsDisposed = false;
            _disposedLock = new object();
        }

        public override void Flush()
        {
        }

        private bool _closed;

        /// <summary>
        /// _closed must be set before Dispose: Dispose sets the read guard, and a Read woken by it
        /// sees _closed and returns 0 instead of waiting again.
        /// </summary>
        public override void Close()
        {
            _closed = true;
            Dispose(true);
        }

        public override string ToString()
        {
            return "OzNetworkStream (" + _name + ")";
        }


        

        public override bool CanRead
        {
            get
            {
                return !IsDisposed && !_closed;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return !IsDisposed && !_closed;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                return long.MinValue;
            }
        }

        public override long Position { get; set; }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public bool IsDisposed;

        /// <summary>
        /// Producer side: each call appends one array and sets the guard, both under the queue
        /// lock, so a reader draining the queue cannot reset the guard between the add and the set
        /// and miss the data.
        /// </summary>
        public void Receive(byte[] data)
        {
            ArgumentNullException.ThrowIfNull(data);

            lock (_receivedDataSegments)
            {
                _receivedDataSegments.Add(data);
                _readGuard.Set();
            }
        }

        private object _syncWrite = new object();
        private object _syncRead = new object();

        /// <summary>
        /// Blocks until data arrives or the stream is closed. Returns at most count bytes, and 0
        /// once closed; count 0 returns 0 at once without waiting.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            if (_closed)
            {
                return 0;
            }

            if (count == 0)
            {
                return 0;
            }

            // The loop covers a wake-up that finds the queue empty: readNextDataChunk then resets
            // the guard, and the next Wait blocks until Receive sets it again.
            while (true)
            {
                _readGuard.Wait();

                if (_closed)
                {
                    return 0;
                }

                byte[] readBuffer;
                int dataLen = readNextDataChunk(count, out readBuffer);

                if (dataLen > 0)
                {
                    Buffer.BlockCopy(readBuffer, 0, buffer, offset, dataLen);
                    return dataLen;
                }

                if (_closed)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Takes up to maxCount bytes from the front of the queue. Example: queued segments of 3
        /// and 5 bytes with maxCount 4 are joined into 8 bytes, the first 4 are returned, and the
        /// other 4 go back as one segment with the guard left set, so the next Read does not block.
        /// </summary>
        private int readNextDataChunk(int maxCount, out byte[] readBuffer)
        {
            lock (_receivedDataSegments)
            {
                // An empty queue resets the guard so Read waits for the next Receive.
                if (_receivedDataSegments.Count == 0)
                {
                    readBuffer = new byte[0];
                    _readGuard.Reset();
                    return 0;
                }

                byte[] data = CyneTraStrings.ConcatByteArrays(_receivedDataSegments);
                _receivedDataSegments.Clear();

                // Everything fits, so the queue is now empty and the guard is reset.
                if (data.Length <= maxCount)
                {
                    readBuffer = data;
                    _readGuard.Reset();
                    return data.Length;
                }

                readBuffer = new byte[maxCount];
                Buffer.BlockCopy(data, 0, readBuffer, 0, maxCount);

                byte[] leftover = new byte[data.Length - maxCount];
                Buffer.BlockCopy(data, maxCount, leftover, 0, data.Length - maxCount);
                _receivedDataSegments.Add(leftover);
                _readGuard.Set();

                return maxCount;
            }
        }

        /// <summary>
        /// Set while the queue may hold data; it starts unset, so a first Read blocks until
        /// Receive.
        /// </summary>
        private ManualResetEventSlim _readGuard = new ManualResetEventSlim(false);

        /// <summary>
        /// Pending arrays in arrival order; this list is also the lock object for itself and for
        /// setting and resetting the guard.
        /// </summary>
        private List<byte[]> _receivedDataSegments = new List<byte[]>();

        /// <summary>
        /// Arguments and state are checked on the calling thread, then the blocking Read runs on
        /// the thread pool and fills the caller's buffer from there.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback,
            object state)
        {
            ValidateBufferArguments(buffer, offset, count);
            ObjectDisposedException.ThrowIf(_closed || IsDisposed, this);

            ManualResetEvent eventWait = new ManualResetEvent(false);
            OzAsyncResult result = new OzAsyncResult(state, eventWait, false, 0);

            Task.Run(() =>
            {
                try
                {
                    result.Result = Read(buffer, offset, count);
                }
                catch (Exception e)
                {
                    result.Exception = e;
                }
                finally
                {
                    // Done in finally so EndRead never waits forever, whether Read returned or
                    // threw; the callback runs last, after the handle is signalled.
                    result.IsCompleted = true;
                    eventWait.Set();
                    callback?.Invoke(result);
                }
            });

            return result;
        }

        /// <summary>
        /// Waits if needed, then rethrows a Read failure with its original stack trace, or returns
        /// the byte count. Only an OzAsyncResult is accepted.
        /// </summary>
        public override int EndRead(IAsyncResult asyncResult)
        {
            ArgumentNullException.ThrowIfNull(asyncResult);
            OzAsyncResult objAsyncResult = asyncResult as OzAsyncResult;
            if (objAsyncResult == null)
            {
                throw new ArgumentException("Invalid async result.", "asyncResult");
            }

            if (!objAsyncResult.IsCompleted)
            {
                objAsyncResult.AsyncWaitHandle.WaitOne();
            }

            if (objAsyncResult.Exception != null)
            {
                ExceptionDispatchInfo.Capture(objAsyncResult.Exception).Throw();
            }

            return objAsyncResult.Result;
        }

        /// <summary>
        /// Same pattern as BeginRead, but the task runs Write, so OnWrite is raised on a pool
        /// thread.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback,
            object state)
        {
            ValidateBufferArguments(buffer, offset, count);
            ObjectDisposedException.ThrowIf(_closed || IsDisposed, this);

            ManualResetEvent eventWait = new ManualResetEvent(false);
            OzAsyncResult result = new OzAsyncResult(state, eventWait, false, 0);

            Task.Run(() =>
            {
                try
                {
                    Write(buffer, offset, count);
                }
                catch (Exception e)
                {
                    result.Exception = e;
                }
                finally
                {
                    result.IsCompleted = true;
                    eventWait.Set();
                    callback?.Invoke(result);
                }
            });

            return result;
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            ArgumentNullException.ThrowIfNull(asyncResult);
            OzAsyncResult objAsyncResult = asyncResult as OzAsyncResult;
            if (objAsyncResult == null)
            {
                throw new ArgumentException("Invalid async result.", "asyncResult");
            }

            if (!objAsyncResult.IsCompleted)
            {
                objAsyncResult.AsyncWaitHandle.WaitOne();
            }

            if (objAsyncResult.Exception != null)
            {
                ExceptionDispatchInfo.Capture(objAsyncResult.Exception).Throw();
            }
        }

        /// <summary>
        /// The slice is copied into a new array so OnWrite handlers hold bytes the caller cannot
        /// change afterwards. Example: offset 2 and count 3 on a 10-byte buffer give a 3-byte array
        /// of bytes 2 to 4.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            byte[] newarray = new byte[count];
            Array.Copy(buffer, offset, newarray, 0, count);
            CallOnWrite(newarray);
        }

        /// <summary>
        /// Raised for each Write with exactly the written bytes.
        /// </summary>
        public event EventHandler<OzByteArrayArgs> OnWrite;

        private void CallOnWrite(byte[] args)
        {
            OnWrite.Raise(this, new OzByteArrayArgs(args));
        }

        public override void SetLength(long value)
        {
        }

        private object _disposedLock;

        /// <summary>
        /// Checks the flag without the lock and again under _disposedLock, so concurrent calls
        /// dispose only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            lock (_disposedLock)
            {
                if (IsDisposed)
                {
                    return;
                }

                IsDisposed = true;
                disposeReadGuard();
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Sets the guard to wake a blocked Read; any exception from Set is swallowed so Dispose
        /// still reaches base.Dispose.
        /// </summary>
        private void disposeReadGuard()
        {
            try
            {
                if (_readGuard == null)
                {
                    return;
                }
                _readGuard.Set();
            }
            catch
            {
            }
        }
    }
}

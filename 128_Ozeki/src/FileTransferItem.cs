/*
 * Wraps one file system event with retry bookkeeping. Each failure is recorded through
 * TryIncrementRetryCounter, and CanRetryNow holds back the next attempt until RetryDelay has
 * passed since the last recorded failure.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class FileTransferItem
    {
        public readonly FileSystemEventArgs EventArgs;
        public int RetryCount { get; private set; }
        public string LastErrorMessage { get; private set; }
        public DateTime? LastErrorUtc { get; private set; }
        public const int MaxRetryCount = 5;
        public static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(1);
        public string RetryInfo { get { return string.Format("{0}/{1}", this.RetryCount, FileTransferItem.MaxRetryCount); } }


        public FileTransferItem(FileSystemEventArgs eventArgs)
        {
            this.EventArgs = eventArgs;
        }

        /// <summary>
        /// Records the error and its time even when the limit is already reached. With
        /// MaxRetryCount at 5, calls one to five return true and raise RetryCount to 5, and the
        /// sixth call returns false.
        /// </summary>
        public bool TryIncrementRetryCounter(string lastErrorMessage)
        {
            this.LastErrorMessage = lastErrorMessage;
            this.LastErrorUtc = OzDateTime.UtcNow;

            if (this.RetryCount >= FileTransferItem.MaxRetryCount)
            {
                return false;
            }
            else
            {
                this.RetryCount++;
                return true;
            }
        }

        public bool CanRetryNow()
        {
            // An item that has never failed may be tried at once.
            if (this.LastErrorUtc == null)
            {
                return true;
            }
            else
            {
                return OzDateTime.UtcNow - this.LastErrorUtc.Value >= FileTransferItem.RetryDelay;
            }
        }
    }
}

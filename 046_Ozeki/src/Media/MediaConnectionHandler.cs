/*
 * Holds one sender and a concurrent set of its receivers, and serves as the shared base for the
 * audio and video handlers. Add and remove report false for a duplicate or absent receiver, which
 * the subclasses use to decide whether to notify both sides. Dispose(bool) is the override point
 * for their cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class MediaConnectionHandler<TSender, TReceiver> : IDisposable
    {
        protected TSender mediaSender;
        protected ConcurrentHashSet<TReceiver> mediaReceivers;

        private int _disposed;
        public MediaConnectionHandler(TSender sender)
        {
            mediaSender = sender;
            mediaReceivers = new ConcurrentHashSet<TReceiver>();
        }

        public int ReceiverCount => mediaReceivers.Count;

        public virtual bool AddReceiver(TReceiver receiver)
        {
            return mediaReceivers.TryAdd(receiver);
        }

        public virtual bool RemoveReceiver(TReceiver receiver)
        {
            return mediaReceivers.TryRemove(receiver);
        }

        public bool Contains(TReceiver receiver)
        {
            return mediaReceivers.Contains(receiver);
        }

        public List<TReceiver> GetReceivers()
        {
            // Returns a copy, so later changes to the set do not show in it.
            return mediaReceivers.ToList();
        }

        ~MediaConnectionHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Interlocked.Exchange(ref _disposed, 1);
        }
    }
}

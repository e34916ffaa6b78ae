using System;
using System.Collections.Generic;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    /// <summary>
    /// Thread-safe per-destination webhook event queue.
    /// Ensures event order is preserved and only one delivery worker is active for a destination at a time.
    /// </summary>
    internal sealed class OzWebhookDestinationQueue
    {
        private readonly Queue<IOzWebhookEventEnvelope> _pending = new();
        private readonly object _lock = new();
        /// <summary>
        /// True while a delivery worker owns this queue; it makes sure only one worker per
        /// destination runs at a time.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Once retired, a queue never accepts events again, so a worker that has already exited
        /// can never be left with work it will not process.
        /// </summary>
        private bool _isRetired;

        /// <summary>
        /// Adds an event envelope to the destination queue.
        /// </summary>
        public bool TryEnqueue(IOzWebhookEventEnvelope envelope, out bool shouldStartWorker)
        {
            lock (_lock)
            {
                if (_isRetired)
                {
                    shouldStartWorker = false;
                    return false;
                }

                _pending.Enqueue(envelope);

                // A running worker will pick up the new item, so only the first enqueue on an idle
                // queue asks the caller to start a worker.
                if (_isActive)
                {
                    shouldStartWorker = false;
                    return true;
                }

                _isActive = true;
                shouldStartWorker = true;
                return true;
            }
        }

        /// <summary>
        /// Dequeues up to <paramref name="maxBatchSize"/> envelopes for batched delivery.
        /// Returns <see langword="false"/> and retires the queue when empty.
        /// </summary>
        public bool TryDequeueBatchOrRetire(int maxBatchSize, out List<IOzWebhookEventEnvelope> batch)
        {
            lock (_lock)
            {
                // Retiring here happens in the same lock step as the emptiness check, so no
                // enqueue can land between "empty" and "worker gone".
                if (_pending.Count == 0)
                {
                    _isActive = false;
                    _isRetired = true;
                    batch = [];
                    return false;
                }

                // Non-positive batch sizes are raised to 1. For example, with 250 pending and a
                // size of 100, the next three calls return batches of 100, 100 and 50.
                int count = Math.Min(_pending.Count, Math.Max(1, maxBatchSize));
                batch = new List<IOzWebhookEventEnvelope>(count);

                for (int i = 0; i < count; i++)
                {
                    batch.Add(_pending.Dequeue());
                }

                return true;
            }
        }

        /// <summary>
        /// Permanently retires this queue, discarding any pending items.
        /// </summary>
        public void Retire()
        {
            lock (_lock)
            {
                _isActive = false;
                _isRetired = true;
                // Pending events are dropped, and TryEnqueue refuses from here on, which sends
                // callers to a fresh queue.
                _pending.Clear();
            }
        }
    }
}

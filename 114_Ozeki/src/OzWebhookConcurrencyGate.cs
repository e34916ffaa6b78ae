using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Internal FIFO concurrency gate for queued webhook delivery.
    /// </summary>
    internal sealed class OzWebhookConcurrencyGate
    {
        /// <summary>
        /// Pending waiters in arrival order; a waiter is only granted a slot from the front, so
        /// earlier callers are served first.
        /// </summary>
        private readonly LinkedList<TaskCompletionSource<bool>> _waiters = new();
        private readonly object _lock = new();
        /// <summary>
        /// Number of slots currently held. It may exceed _maxConcurrency after MaxConcurrency is
        /// lowered, until enough Release calls bring it back down.
        /// </summary>
        private int _currentCount;
        private int _maxConcurrency;

        /// <summary>
        /// Initializes an async FIFO gate with the specified maximum concurrency.
        /// </summary>
        /// <param name="maxConcurrency">
        /// Maximum number of concurrent operations. Values below 1 are clamped to 1.
        /// </param>
        public OzWebhookConcurrencyGate(int maxConcurrency = 10)
        {
            _maxConcurrency = Math.Max(1, maxConcurrency);
        }

        /// <summary>
        /// Maximum number of concurrent operations allowed by this gate.
        /// Values below 1 are clamped to 1.
        /// Lowering this value does not interrupt operations that are already in progress.
        /// </summary>
        public int MaxConcurrency
        {
            get
            {
                lock (_lock)
                {
                    return _maxConcurrency;
                }
            }
            set
            {
                int normalizedValue = Math.Max(1, value);

                lock (_lock)
                {
                    _maxConcurrency = normalizedValue;
                    // Raising the limit must wake queued waiters immediately, otherwise they would
                    // stay blocked until the next Release even though slots are free.
                    ReleaseWaitersIfNeededLock();
                }
            }
        }

        /// <summary>
        /// Waits asynchronously until a concurrency slot becomes available.
        /// </summary>
        /// <param name="cancellationToken">
        /// Token used to cancel a wait before a slot has been acquired.
        /// </param>
        /// <remarks>
        /// Callers that call <see cref="WaitAsync(CancellationToken)"/> are assumed to also eventually call
        /// <see cref="Release"/>, usually from a <c>finally</c> block, after the protected work completes.
        /// If the returned task completes successfully, a slot was acquired and must later be released.
        /// If the returned task is canceled, no slot is acquired and the caller must not call <see cref="Release"/>.
        /// </remarks>
        public async Task WaitAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            TaskCompletionSource<bool> waiter;
            LinkedListNode<TaskCompletionSource<bool>> node;

            lock (_lock)
            {
                // Fast path: no allocation when a slot is free. It only succeeds when no one is
                // queued, because waiters are granted slots under this same lock whenever a slot
                // frees.
                if (_currentCount < _maxConcurrency)
                {
                    _currentCount++;
                    return;
                }

                // Continuations run asynchronously so that granting a slot inside the lock never
                // runs the waiter's code on the releasing thread while the lock is held.
                waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                node = _waiters.AddLast(waiter);
            }

            using CancellationTokenRegistration registration = cancellationToken.Register(
                state =>
                {
                    (OzWebhookConcurrencyGate gate, LinkedListNode<TaskCompletionSource<bool>> waitNode, CancellationToken token) =
                        ((OzWebhookConcurrencyGate, LinkedListNode<TaskCompletionSource<bool>>, CancellationToken))state!;

                    // If the token is already canceled, Register runs this callback synchronously,
                    // so a waiter enqueued just before cancellation is still removed.
                    gate.CancelWaiter(waitNode, token);
                },
                (this, node, cancellationToken));

            // Disposing the registration after the await keeps a late cancellation from touching a
            // waiter that already owns a slot.
            await waiter.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Releases an acquired concurrency slot.
        /// </summary>
        /// <remarks>
        /// Callers must only call <see cref="Release"/> after successfully acquiring a slot through
        /// <see cref="WaitAsync(CancellationToken)"/>. Calling <see cref="Release"/> without an acquired slot
        /// reduces the number of busy slots and can allow extra operations to run concurrently.
        /// </remarks>
        public void Release()
        {
            lock (_lock)
            {
                // Guard keeps the count from going negative when Release is called more times than
                // slots were acquired.
                if (_currentCount > 0)
                {
                    _currentCount--;
                }

                ReleaseWaitersIfNeededLock();
            }
        }

        /// <summary>
        /// Releases queued waiters while slots are available. Must be called while holding <see cref="_lock"/>.
        /// </summary>
        private void ReleaseWaitersIfNeededLock()
        {
            while (_currentCount < _maxConcurrency && _waiters.First is not null)
            {
                LinkedListNode<TaskCompletionSource<bool>> node = _waiters.First;
                _waiters.RemoveFirst();

                // TrySetResult can fail if the waiter was already canceled; the slot is then not
                // counted and the loop moves on to the next waiter.
                if (node.Value.TrySetResult(true))
                {
                    _currentCount++;
                }
            }
        }

        /// <summary>
        /// Removes and cancels a specific pending waiter when its token is canceled.
        /// </summary>
        private void CancelWaiter(LinkedListNode<TaskCompletionSource<bool>> node, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                // A null List means the node was already dequeued by ReleaseWaitersIfNeededLock.
                // In that case the TrySetCanceled below fails, because the result is already set,
                // so the acquired slot is kept.
                if (node.List is not null)
                {
                    _waiters.Remove(node);
                }
            }

            // Called outside the lock so the cancellation is not completed while the lock is held.
            node.Value.TrySetCanceled(cancellationToken);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Ozeki.HttpApiV2.Models;


namespace Ozeki
{
    /// <summary>
    /// Dispatches V2 webhook HTTP requests on background workers so V2 event publishing
    /// never blocks the calling thread. Proxy configuration and webhook settings
    /// (timeout, retries, concurrency) are read from the user configuration.
    /// </summary>
    internal sealed class OzWebhookDispatcher : IDisposable
    {
        /// <summary>
        /// Url and Secret together form the key, so the same URL with a different secret gets its
        /// own queue and worker.
        /// </summary>
        internal readonly record struct OzWebhookDestination(string Url, string? Secret);

        private const int DefaultWebhookTimeoutSec = 10;
        private const int DefaultWebhookMaxRetries = 20;
        private const int DefaultWebhookRetryBaseDelaySeconds = 60;
        private const int DefaultMaxBatchSize = 100;

        private readonly OzC_HttpUser _user;
        private readonly OzWebhookConcurrencyGate _gate;
        private readonly ConcurrentDictionary<OzWebhookDestination, OzWebhookDestinationQueue> _destinations = new();
        private readonly ConcurrentDictionary<Task, byte> _activeWorkers = new();
        private readonly CancellationTokenSource _cts = new();
        /// <summary>Serializes <see cref="Dispose"/> against worker start/retire to avoid missed cancellation.</summary>
        private readonly object _lifecycleLock = new();
        private volatile bool _disposed;

        /// <summary>
        /// Current cap on concurrent webhook deliveries (matches queued send behavior in <see cref="OzWebhookConcurrencyGate"/>).
        /// </summary>
        public int MaxConcurrency
        {
            get => _gate.MaxConcurrency;
            set => _gate.MaxConcurrency = value;
        }

        /// <summary>
        /// Initializes dispatcher state and concurrency limit from user configuration.
        /// </summary>
        /// <param name="user">Owning HTTP user.</param>
        /// <exception cref="ArgumentNullException"><paramref name="user"/> is null.</exception>
        public OzWebhookDispatcher(OzC_HttpUser user)
        {
            ArgumentNullException.ThrowIfNull(user);
            _user = user;
            // The concurrency gate is shared by all destinations, so the cap limits total
            // in-flight sends, not sends per URL.
            _gate = new OzWebhookConcurrencyGate(_user.ConfigOfImpl.WebhookMaxConcurrentRequests);
        }

        /// <summary>
        /// Enqueues a webhook envelope for V2 delivery. Returns immediately; delivery occurs
        /// on a per-destination background worker.
        /// </summary>
        /// <param name="url">Absolute HTTP(S) URL of the webhook receiver.</param>
        /// <param name="secret">Optional shared secret for request signing.</param>
        /// <param name="envelope">Event envelope to serialize and send.</param>
        /// <exception cref="ArgumentException"><paramref name="url"/> is null or whitespace.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="envelope"/> is null.</exception>
        public void Enqueue(string url, string? secret, IOzWebhookEventEnvelope envelope)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(url);
            ArgumentNullException.ThrowIfNull(envelope);

            if (_disposed)
            {
                return;
            }

            var destination = new OzWebhookDestination(url, secret);

            // When a worker retires between dictionary removal and publish, we retry so events are not dropped.
            // A retired queue is removed from the dictionary before the next attempt.
            while (!_disposed)
            {
                // Because a retired queue refuses enqueues, the removal below lets the next
                // GetOrAdd create a fresh queue for the same destination.
                OzWebhookDestinationQueue queue = _destinations.GetOrAdd(destination, static _ => new OzWebhookDestinationQueue());

                if (queue.TryEnqueue(envelope, out bool shouldStartWorker))
                {
                    if (shouldStartWorker)
                    {
                        StartDestinationWorker(destination, queue);
                    }

                    return;
                }

                // Removes the queue only if it is still the mapped value, so a newer queue added
                // by another thread is not evicted.
                _destinations.TryRemove(KeyValuePair.Create(destination, queue));
            }
        }

        /// <summary>
        /// Starts a persistent background worker for a destination that has pending work.
        /// </summary>
        private void StartDestinationWorker(OzWebhookDestination destination, OzWebhookDestinationQueue queue)
        {
            // Taking the lifecycle lock makes the disposed check, the worker registration and
            // Dispose's snapshot of _activeWorkers mutually exclusive, so Dispose cannot miss a
            // worker it needs to wait for.
            lock (_lifecycleLock)
            {
                if (_disposed)
                {
                    // After disposal, the queued event is discarded and the queue is retired and
                    // unmapped instead of starting a worker.
                    queue.Retire();
                    _destinations.TryRemove(KeyValuePair.Create(destination, queue));
                    return;
                }

                CancellationToken token = _cts.Token;
                var task = Task.Run(() => ProcessDestinationWorkerSafeAsync(destination, queue, token));
                // Workers are tracked so Dispose can wait for them; the continuation below stops
                // tracking each one when it ends.
                _activeWorkers.TryAdd(task, 0);
                _ = task.ContinueWith(
                    t => _activeWorkers.TryRemove(t, out _),
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Destination worker loop wrapper that owns cleanup on worker exit.
        /// </summary>
        private async Task ProcessDestinationWorkerSafeAsync(
            OzWebhookDestination destination,
            OzWebhookDestinationQueue destinationQueue,
            CancellationToken cancellationToken)
        {
            try
            {
                // Batches are sent one after another, so each destination's events go out in
                // enqueue order.
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!destinationQueue.TryDequeueBatchOrRetire(DefaultMaxBatchSize, out List<IOzWebhookEventEnvelope>? batch))
                    {
                        return;
                    }

                    await DeliverBatchWithRetryAsync(destination, batch!, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Expected during dispose/shutdown; swallow to avoid unhandled background task exceptions
            }
            catch (Exception ex)
            {
                OzLogger.Log(_user.LogSource, LogLevel.Error, $"Unhandled error in webhook worker for '{destination.Url}': {ex.Message}");
            }
            finally
            {
                // Retiring before unmapping ensures a concurrent Enqueue either got in before this
                // point or will find a refusing queue and retry with a new one.
                destinationQueue.Retire();
                _destinations.TryRemove(KeyValuePair.Create(destination, destinationQueue));
            }
        }

        /// <summary>
        /// Delivers a batch of V2 events as a JSON array with retry on transient failures.
        /// </summary>
        private async Task DeliverBatchWithRetryAsync(
            OzWebhookDestination destination,
            List<IOzWebhookEventEnvelope> batch,
            CancellationToken cancellationToken)
        {
            OzConf_C_HttpUser webhookConfig = _user.ConfigOfImpl;
            // A WebhookMaxRetries of 0 means a single attempt; only a negative value falls back to
            // the default of 20 retries, which gives 21 attempts.
            int maxRetries = webhookConfig.WebhookMaxRetries >= 0
                ? webhookConfig.WebhookMaxRetries
                : DefaultWebhookMaxRetries;
            int baseDelaySeconds = webhookConfig.WebhookRetryBaseDelaySeconds > 0
                ? webhookConfig.WebhookRetryBaseDelaySeconds
                : DefaultWebhookRetryBaseDelaySeconds;
            int timeoutSec = webhookConfig.WebhookTimeout > 0
                ? webhookConfig.WebhookTimeout
                : DefaultWebhookTimeoutSec;

            // The payload is serialized once, so every retry POSTs, and signs, the same body.
            List<object> batchPayload = [.. batch.Cast<object>()];
            string jsonPayload = OzHttpApiV2Json.Serialize(batchPayload);

            for (int attempt = 0; attempt <= maxRetries; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Attempt 0 runs at once. Later attempts wait outside the gate, so a slot is not
                // held during the backoff.
                await DelayBeforeRetryAsync(attempt, baseDelaySeconds, cancellationToken).ConfigureAwait(false);

                if (await TrySendBatchWithGateAsync(
                    destination,
                    jsonPayload,
                    timeoutSec,
                    attempt,
                    cancellationToken).ConfigureAwait(false))
                {
                    return;
                }

                LogWebhookRetry(destination.Url, baseDelaySeconds, attempt, maxRetries);
            }

            OzLogger.Log(_user.LogSource, LogLevel.Error, $"V2 webhook delivery permanently failed for '{destination.Url}' after {maxRetries + 1} attempts. Dropped {batch.Count} event(s).");
        }

        /// <summary>
        /// Acquires a concurrency slot and sends one webhook attempt.
        /// Returns true if the attempt succeeded; otherwise false.
        /// </summary>
        private async Task<bool> TrySendBatchWithGateAsync(
            OzWebhookDestination destination,
            string jsonPayload,
            int timeoutSec,
            int attempt,
            CancellationToken cancellationToken)
        {
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await TrySendWebhookAttemptAsync(
                    destination.Url,
                    jsonPayload,
                    destination.Secret,
                    timeoutSec,
                    attempt,
                    cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }

        private static TimeSpan CalculateRetryDelay(int attempt, int baseDelaySeconds)
        {
            if (attempt <= 0)
            {
                return TimeSpan.Zero;
            }

            int zeroBasedAttempt = attempt - 1;
            // The delay is base * (1 + (attempt-1)^2). With a base of 60 this gives 60s, 120s,
            // 300s and 600s for attempts 1 to 4. Large values can overflow int.
            int retryDelaySeconds = baseDelaySeconds + (baseDelaySeconds * zeroBasedAttempt * zeroBasedAttempt);
            return TimeSpan.FromSeconds(retryDelaySeconds);
        }

        private static Task DelayBeforeRetryAsync(int attempt, int baseDelaySeconds, CancellationToken cancellationToken)
        {
            if (attempt <= 0)
            {
                return Task.CompletedTask;
            }

            return Task.Delay(CalculateRetryDelay(attempt, baseDelaySeconds), cancellationToken);
        }

        /// <summary>
        /// Sends one webhook attempt and returns false when a retry is needed.
        /// </summary>
        /// <param name="url">Receiver URL.</param>
        /// <param name="jsonPayload">JSON object or array string (V2).</param>
        /// <param name="secret">Optional signing secret; when set, sets X-Hub-Signature-256 on the POST.</param>
        /// <param name="timeoutSec">Per-request timeout in seconds.</param>
        /// <param name="attempt">Zero-based retry index.</param>
        /// <param name="cancellationToken">Shutdown cancellation.</param>
        /// <returns>True when delivery finished and HTTP status is success (2xx).</returns>
        private async Task<bool> TrySendWebhookAttemptAsync(
            string url,
            string jsonPayload,
            string? secret,
            int timeoutSec,
            int attempt,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A per-request source linked to shutdown, so disposal also aborts the request in
            // flight.
            CancellationTokenSource requestCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            OzHttpDownloadParams httpParams;
            try
            {
                httpParams = CreateWebhookDownloadParams(url, jsonPayload, secret, timeoutSec, requestCts);

                bool completed = await ExecuteHttpDownloadSafeAsync(httpParams, url, attempt, cancellationToken).ConfigureAwait(false);
                LogWebhookCommunication(httpParams);
                // Failure is reported by the return value rather than an exception, including for
                // non-2xx responses, and the caller retries on false.
                return completed && httpParams.IsSuccessResponseStatusCode;
            }
            finally
            {
                // The source is also stored in httpParams, so it must not be used after this
                // method returns.
                requestCts?.Dispose();
            }
        }

        private async Task<bool> ExecuteHttpDownloadSafeAsync(
            OzHttpDownloadParams httpParams,
            string webhookUrl,
            int attempt,
            CancellationToken shutdownToken)
        {
            try
            {
                return await OzHttpClient.HttpDownloadUsingHttpClientAsync(httpParams).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (shutdownToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                OzLogger.Log(_user.LogSource, LogLevel.Warning, $"V2 webhook delivery failed for '{webhookUrl}' (attempt {attempt + 1}): {ex.Message}");
                return false;
            }
        }

        private OzHttpDownloadParams CreateWebhookDownloadParams(
            string url,
            string jsonPayload,
            string? secret,
            int timeoutSec,
            CancellationTokenSource cts)
        {
            var httpParams = new OzHttpDownloadParams
            {
                RequestMethod = HTTPRequestMethod.POST,
                Url = url,
                PostData = jsonPayload,
                TimeoutInSec = timeoutSec,
                ProxyConfig = _user.ConfigOfImpl.ToHttpClientConfig(),
                DisableCertificateValidation = false,
                DisableExpect100Continue = true,
                DisableAttachOzekiHeaders = false,
                Async = false,
                CancellationToken = cts.Token,
                CancellationTokenSource = cts
            };
            httpParams.SetContentTypeToJSON(false);
            AttachSignatureIfConfigured(httpParams, secret, jsonPayload);
            return httpParams;
        }

        /// <summary>
        /// When a shared secret is set and non-empty, adds the GitHub-style
        /// X-Hub-Signature-256 header for integrity verification on the receiver.
        /// </summary>
        /// <param name="httpParams">Download params to mutate (request headers).</param>
        /// <param name="secret">Shared secret; no header when null or empty.</param>
        /// <param name="jsonPayload">Exact UTF-8 JSON body that will be POSTed.</param>
        private static void AttachSignatureIfConfigured(
            OzHttpDownloadParams httpParams,
            string? secret,
            string jsonPayload)
        {
            // An empty secret is treated as no secret, so no signature header is sent.
            if (string.IsNullOrEmpty(secret))
            {
                return;
            }

            // The signature is computed over the exact string sent as PostData; changing the body
            // after this line would invalidate it.
            string sig = OzWebhookSigner.CreateHeaderValue(secret, jsonPayload);
            httpParams.RequestHeaders["X-Hub-Signature-256"] = sig;
        }

        private void LogWebhookCommunication(OzHttpDownloadParams httpParams)
        {
            if (!string.IsNullOrEmpty(httpParams.Error))
            {
                OzLogger.Log(_user.LogSource, LogLevel.Error, httpParams.Error + " Url:" + httpParams.Url);
            }
            else if (_user.CanLogCommunication)
            {
                OzLogger.Log(_user.LogSource, LogLevel.Debug, "<-", httpParams.LogRequest, false, true);
                OzLogger.Log(_user.LogSource, LogLevel.Debug, "->", httpParams.LogResponse, false, true);
            }
        }

        /// <summary>
        /// Logs when the next attempt will run.
        /// </summary>
        private void LogWebhookRetry(string webhookUrl, int baseDelaySeconds, int attempt, int maxRetries)
        {
            // No message after the last attempt; the caller logs the permanent failure instead.
            if (attempt < maxRetries)
            {
                // Attempt numbers are shown one-based: failed attempt 0 logs as "attempt 1" along
                // with the delay before attempt index 1.
                TimeSpan retryDelay = CalculateRetryDelay(attempt + 1, baseDelaySeconds);
                OzLogger.Log(_user.LogSource, LogLevel.Debug, $"Retrying V2 webhook to '{webhookUrl}' in {retryDelay.TotalSeconds}s (attempt {attempt + 1}/{maxRetries + 1}).");
            }
        }

        /// <summary>
        /// Stops new webhook work, cancels in-flight delivery, and disposes the cancellation source
        /// once the background workers have finished.
        /// </summary>
        public void Dispose()
        {
            Task[] workersToWait;
            lock (_lifecycleLock)
            {
                if (_disposed)
                {
                    return;
                }

                // Set inside the lock so that StartDestinationWorker either runs before this and
                // is included in the snapshot, or sees the flag and does not start a worker.
                _disposed = true;
                _cts.Cancel();
                workersToWait = [.. _activeWorkers.Keys];
            }

            bool canDisposeCts = true;

            try
            {
                // The wait is capped at 5 seconds. If workers are still running, the source is
                // left undisposed because they may still read or link to its token.
                if (workersToWait.Length > 0 && !Task.WaitAll(workersToWait, TimeSpan.FromSeconds(5)))
                {
                    canDisposeCts = false;
                }
            }
            catch (OperationCanceledException)
            {
                // Workers observed cancellation and have finished.
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(static e => e is OperationCanceledException))
            {
                // Workers observed cancellation and have finished.
            }
            finally
            {
                if (canDisposeCts)
                {
                    _cts.Dispose();
                }
            }
        }
    }
}

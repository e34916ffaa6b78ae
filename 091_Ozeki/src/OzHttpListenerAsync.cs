/*
 * Wraps an HttpListener so that requests are accepted in a background loop and each one runs a
 * supplied async handler on the thread pool, with at most 100 handlers running at once. Start
 * opens the listener and launches the accept loop with a fresh cancellation token. Stop cancels
 * that token, stops the listener and waits for the loop, which lets Start run again afterwards. A
 * handler that throws produces a 500 response, and a cancellation while waiting or handling
 * produces a 503.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    public class OzHttpListenerAsync : IOzHttpListener
    {
        private HttpListener _listener;
        private CancellationTokenSource? _cts;
        private Task? _listenerTask;
        private IOzHttpListenerPrefixCollection _prefixes;
        /// <summary>
        /// Caps handler executions at 100 at a time; further accepted requests wait in
        /// ProcessRequestSafeAsync until a slot is released.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(100);
        private RequestHandler _requestHandler;

        public IOzHttpListenerPrefixCollection Prefixes { get { return _prefixes; } }
        public bool IsListening => _listener.IsListening;

        public AuthenticationSchemes AuthenticationSchemes
        {
            get => _listener.AuthenticationSchemes;
            set => _listener.AuthenticationSchemes = value;
        }
        public delegate Task RequestHandler(OzHttpListenerContextDotNet context, CancellationToken cancellationToken);

        public event EventHandler<OzHttpListenerArgs>? OnContextAvailable;

        public OzHttpListenerAsync(RequestHandler requestHandler)
        {
            _listener = new HttpListener();
            _prefixes = new OzHttpListenerPrefixCollectionDotNet(_listener.Prefixes);
            _requestHandler = requestHandler;
        }

        public void Start()
        {
            // Calls made while the loop exists do nothing; only Stop clears _listenerTask.
            if (_listenerTask != null) return;

            _listener.Start();
            _cts = new CancellationTokenSource();
            _listenerTask = StartListenerAsync(_cts.Token);
        }

        public void Stop()
        {
            if (_cts == null || _listenerTask == null) return;

            _cts.Cancel();
            // Stopping the listener makes the pending GetContextAsync throw, which ends the loop;
            // the token alone does not interrupt that await.
            _listener.Stop();

            try
            {
                // Waits at most 15 seconds for the accept loop only; handlers launched through
                // Task.Run are not tracked and may still be running.
                _listenerTask.Wait(TimeSpan.FromSeconds(15));
            }
            catch (AggregateException) { }

            _listenerTask = null;
            _cts.Dispose();
            _cts = null;
        }

        public void Close()
        {
            _listener.Close();
            _semaphore.Dispose();
        }

        private async Task StartListenerAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested && _listener.IsListening)
            {
                try
                {
                    var context = await _listener.GetContextAsync();

                    // Not awaited, so the loop returns to accepting at once; every handler shares
                    // the loop's token.
                    _ = Task.Run(async () =>
                    {
                        await ProcessRequestSafeAsync(context, ct);
                    });
                }
                catch (OperationCanceledException) { break; }
                catch (HttpListenerException) { break; }
                catch (ObjectDisposedException) { break; }
                catch (Exception) { break; }
            }
        }

        private async Task ProcessRequestSafeAsync(HttpListenerContext context, CancellationToken ct)
        {
            // Marks whether a slot was taken, so finally releases only a slot that was acquired.
            // SemaphoreSlim(100) sets no maximum, so an extra Release would raise the limit.
            bool semaphoreAcquired = false;
            try
            {
                await _semaphore.WaitAsync(ct);
                semaphoreAcquired = true;

                var ozContext = new OzHttpListenerContextDotNet(context);
                await _requestHandler(ozContext, ct);
            }
            catch (OperationCanceledException)
            {
                // The client may already be gone, so any failure while writing the status is
                // ignored.
                try
                {
                    context.Response.StatusCode = 503;
                    context.Response.Close();
                }
                catch { }
            }
            catch (Exception)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch { }
            }
            finally
            {
                if (semaphoreAcquired)
                {
                    _semaphore.Release();
                }
            }
        }

        public void BeginGettingContext() { }
    }
}

/*
 * Runs web requests with a watchdog that aborts them shortly before their timeout. ExecuteRequest
 * runs GetResponse on a task whose cancellation token fires Timeout minus 300 ms after start and
 * aborts the request. ManageRequestTimeout does the same for a WebClientEx by waiting on its
 * Semafor and cancelling the client if it is still busy. Timeouts under 1000 ms get only a warning
 * and no watchdog. The constructor is private, so TakeOver is the only way to create and install
 * an instance.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    public class OzWebRequestExecutorLinux : IOzWebRequestExecutor
    {
        static int AbortBeforeTimeout = 300;
        static int TimeoutMinimumVal = 1000;

        OzWebRequestExecutorLinux() {}

        public static void TakeOver()
        {
            OzWebRequestExecutor.SetInstance(new OzWebRequestExecutorLinux());
        }

        public WebResponse ExecuteRequest(WebRequest request)
        {
            try
            {
                // A Timeout of -1 (infinite) also takes this path, so the request runs directly
                // and a warning is logged.
                if (request.Timeout < TimeoutMinimumVal)
                {
                    logTimeoutWarning(request.RequestUri.AbsoluteUri, request.Timeout);
                    return request.GetResponse();
                }

                var cts = new CancellationTokenSource();
                // Example: a Timeout of 5000 ms makes the token fire after 4700 ms, so the abort
                // comes before the request's own timeout.
                cts.CancelAfter((request.Timeout - AbortBeforeTimeout));

                Task<WebResponse> req = new Task<WebResponse>(() => executeRequest(request, cts.Token), cts.Token);
                // Disposes the token source once the task ends, whether it succeeded, failed or
                // was cancelled.
                req.ContinueWith(t =>
                {
                    cts.Dispose();
                });
                req.Start();
                req.Wait();
                return req.Result;

            }
            catch (Exception e)
            {

                // Unwrapping only changes the logged message; the bare throw rethrows the caught
                // exception, which after Wait is an AggregateException.
                AggregateException ae = e as AggregateException;
                if (ae != null)
                    e = ae.InnerException;

                OzLogger.Log(OzFramework.LogSource, LogLevel.Error,
                                "Error occured while executing request: " + request.RequestUri.AbsoluteUri +
                                ". Reason: " + e.Message);
                throw;
            }
        }

        private static WebResponse executeRequest(WebRequest request, CancellationToken ct)
        {
            // Disposing the registration when GetResponse returns stops a later cancellation from
            // aborting a finished request.
            using (CancellationTokenRegistration ctr = ct.Register(() => request.Abort(), useSynchronizationContext: false))
                return request.GetResponse();
        }

        public void ManageRequestTimeout(WebClientEx client)
        {
            if (client.Timeout < TimeoutMinimumVal)
            {
                logTimeoutWarning(client.BaseAddress, client.Timeout);
                return;
            }
            
            if(client.Semafor == null)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning, "Samefor is null in WebClientEx. URL: " + client.BaseAddress);
                return;
            }

            // Runs on a separate task so the caller is not blocked. Example: a Timeout of 2000 ms
            // waits up to 1700 ms.
            Task t = new Task(() =>
            {
                abortIfTimeoutReached(client, client.Timeout - AbortBeforeTimeout);
            });

            t.Start();
        }

        private void abortIfTimeoutReached(WebClientEx client, int timeout)
        {
            // A signal within the wait means the request finished in time; otherwise the client is
            // cancelled only if it is still busy.
            if (client.Semafor.WaitOne(timeout))
                return;

            if (!client.IsBusy)
                return;

            client.CancelAsync();
            OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                                    "Request aborted due to timeout. URL: " + client.BaseAddress);
        }

        private void logTimeoutWarning(string requestUrl, int timeout)
        {
            OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                        "Timeout value of a request is too low (" + timeout + " ms). In this case the request might be stuck if it timed out due to a bug in Mono platform. "
                        + "Please set the timeout value to at least " + TimeoutMinimumVal + " ms. URL: " + requestUrl);
        }
    }
}

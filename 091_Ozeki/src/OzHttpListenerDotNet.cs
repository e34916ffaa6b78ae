using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Wraps System.Net.HttpListener behind IOzHttpListener; requests are pulled by a pool of
    /// worker loops started from BeginGettingContext and handed out through OnContextAvailable.
    /// </summary>
    public class OzHttpListenerDotNet : IOzHttpListener
    {
        private HttpListener _listener;
        private IOzHttpListenerPrefixCollection _prefixes;
        private Thread _requestProcessThread;

        public event EventHandler<OzHttpListenerArgs> OnContextAvailable;

        public OzHttpListenerDotNet()
        {
            _listener = new HttpListener();
            // The prefix wrapper shares the listener's own prefix collection, so prefixes added
            // here go straight to the underlying listener.
            _prefixes = new OzHttpListenerPrefixCollectionDotNet(_listener.Prefixes);
        }

        /// <summary> Gets or sets the scheme used to authenticate clients. </summary>
        public AuthenticationSchemes AuthenticationSchemes
        {
            get => _listener.AuthenticationSchemes;
            set => _listener.AuthenticationSchemes = value;
        }

        /// <summary> Shuts down the HttpListener object immediately, discarding all currently queued requests. </summary>
        public void Close()
        {
            _listener.Close();
        }

        /// <summary> Allows this instance to receive incoming requests. </summary>
        public void Start()
        {
            _listener.Start();
        }

        /// <summary> Causes this instance to stop receiving incoming requests. </summary>
        public void Stop()
        {
            // The listener is stopped first so the worker loops see IsListening turn false and
            // leave on their own before the thread is interrupted.
            stopListener();
            stopRequestProcessThread();
        }

        /// <summary> Causes this instance to stop receiving incoming requests. </summary>
        private void stopListener()
        {
            _listener.Stop();
            // Stop also closes the listener, so an instance that has been stopped cannot be
            // started again.
            _listener.Close();
        }

        /// <summary> Stops the thread that processes the incoming requests. </summary>
        private void stopRequestProcessThread()
        {
            // Stop may run before BeginGettingContext ever started a thread.
            if (_requestProcessThread == null)
                return;

            _requestProcessThread.Interrupt();
            // Clearing the field lets a later Stop return early instead of touching the old thread
            // again.
            _requestProcessThread = null;
        }

        /// <summary>
        /// Begins an asynchronous operation to retrieve incoming client requests from a new thread.
        /// The new thread will handle the client requests until the listener will be stopped.
        /// </summary>
        public void BeginGettingContext()
        {
            // Each call starts a new thread and overwrites the field, so only the thread from the
            // latest call is reachable from Stop.
            _requestProcessThread = new Thread(StartListener);
            _requestProcessThread.Start();
        }

        /// <summary>
        /// Begins an asynchronous operation to retrieve incoming client requests as long as the listener is running.
        /// </summary>
        /// <param name="s"> state information Object passed while starting a Thread </param>
        private void StartListener(Object s)
        {
            try
            {
                // Up to 20 loops run side by side, each waiting for one request at a time, so as
                // many as 20 contexts can be in flight at once. Each loop has its own thread: they
                // block for good, so on thread-pool threads they starved the pool after start.
                Task.WaitAll(Enumerable.Range(0, 20).Select(x => Task.Factory.StartNew(() =>
                    {
                        while (true)
                        {
                            try
                            {
                                // Each loop ends once the listener stops; this is the normal way
                                // out of the loop.
                                if (!_listener.IsListening)
                                    break;
                                ProcessRequest();
                            }
                            catch (ThreadInterruptedException)
                            {
                                break;
                            }
                            catch (ThreadAbortException)
                            {
                                break;
                            }
                        }
                    }, TaskCreationOptions.LongRunning)).ToArray()
                );
            }
            catch
            {
                return;
            }
        }

        /// <summary> Gets the HTTP URI prefixes handled by this OzHttpListener. </summary>
        public IOzHttpListenerPrefixCollection Prefixes => _prefixes;

        /// <summary> Gets a value that indicates whether the System.Net.HttpListener are processing incoming requests. </summary>
        public bool IsListening => _listener.IsListening;

        /// <summary> Gets an incoming request as a synchronous operation. </summary>
        private bool ProcessRequest()
        {
            // Returns false at once when the listener is not running, so a loop does not block on
            // a listener that has stopped.
            if (!_listener.IsListening)
                return false;
            try
            {
                // The listener is passed as state, but GettingContext reads the field and does not
                // use it.
                IAsyncResult result = _listener.BeginGetContext(GettingContext, _listener);
                // Blocks this worker until the callback has been scheduled, so each loop keeps at
                // most one pending BeginGetContext.
                return result.AsyncWaitHandle.WaitOne();
            }
            catch
            {
                return false;
            }
        }

        /// <summary> Request handling method </summary>
        private void GettingContext(IAsyncResult result)
        {
            {
                try
                {
                    // A callback can still arrive after Stop; EndGetContext is skipped then.
                    if (!_listener.IsListening)
                        return;
                    HttpListenerContext context = _listener.EndGetContext(result);
                    ContextAvailable(new OzHttpListenerArgs(new OzHttpListenerContextDotNet(context), this));
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary> This method invokes the OzHttpListener.OnContextAvailable event. </summary>
        /// <param name="args"> Event arguments. </param>
        private void ContextAvailable(OzHttpListenerArgs args)
        {
            // Handlers run on the thread-pool thread of the completion callback, so several may
            // run at once.
            OnContextAvailable?.Invoke(this, args);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;

namespace CyneTra
{
    /// <summary>
    /// A worker thread with a message queue. Messages posted from any thread are handled one by
    /// one by OnMessage on the module's own thread; priority messages go before the others.
    /// </summary>
    public class OzThreadModule
    {
        public const int WM_QUIT = -1;

        public string ThreadName { get; private set; }
        public Thread thread;

        public volatile bool Stopped = true;
        protected ManualResetEvent ModuleStarted = new ManualResetEvent(false);
        protected ManualResetEvent ModuleStopped = new ManualResetEvent(false);

        private readonly LinkedList<OzThreadMessage> queue = new LinkedList<OzThreadMessage>();
        private readonly AutoResetEvent messageAvailable = new AutoResetEvent(false);

        public OzThreadModule(string name)
        {
            ThreadName = name;
        }

        public int MessageCount
        {
            get { lock (queue) return queue.Count; }
        }

        public virtual void Start()
        {
            if (thread != null && thread.IsAlive)
                return;
            ModuleStarted.Reset();
            ModuleStopped.Reset();
            Stopped = false;
            thread = new Thread(Execute);
            thread.Name = ThreadName;
            thread.IsBackground = true;
            thread.Start();
            ModuleStarted.WaitOne(5000);
        }

        /// <summary>
        /// Asks the thread to finish: the quit message is queued behind the messages already
        /// posted, so those are still handled.
        /// </summary>
        public virtual void Stop()
        {
            PostMessage(this, WM_QUIT, null, null, false);
        }

        /// <summary>
        /// Starts the thread; returns when it is ready to handle messages.
        /// </summary>
        public void StartAndWait()
        {
            Start();
        }

        /// <summary>
        /// Asks the thread to stop and waits (at most 30 seconds) until it has.
        /// </summary>
        public void StopAndWait()
        {
            Stop();
            WaitUntilStopped(30000);
        }

        public bool WaitUntilStopped(int timeoutMs)
        {
            if (thread == null)
                return true;
            return ModuleStopped.WaitOne(timeoutMs);
        }

        public OzThreadMessage PostMessage(object sender, int messageId, object messageParam1, object messageParam2)
        {
            return PostMessage(sender, messageId, messageParam1, messageParam2, false);
        }

        public OzThreadMessage PostMessage(object sender, int messageId, object messageParam1, object messageParam2, bool priority)
        {
            OzThreadMessage msg = new OzThreadMessage(sender, messageId, messageParam1, messageParam2);
            lock (queue)
            {
                if (priority)
                    queue.AddFirst(msg);
                else
                    queue.AddLast(msg);
            }
            messageAvailable.Set();
            return msg;
        }

        public void PostPriorityMessage(object sender, int messageId, object messageParam1, object messageParam2)
        {
            PostMessage(sender, messageId, messageParam1, messageParam2, true);
        }

        /// <summary>
        /// Waits up to a second for messages and handles all that are queued.
        /// </summary>
        protected void GetMessages()
        {
            messageAvailable.WaitOne(1000);
            while (!Stopped)
            {
                OzThreadMessage msg;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return;
                    msg = queue.First.Value;
                    queue.RemoveFirst();
                }
                if (msg.MessageId == WM_QUIT)
                {
                    OnStopRequested();
                    Stopped = true;
                    return;
                }
                OnMessage(msg);
            }
        }

        /// <summary>
        /// Handles the messages queued so far without waiting; a long running handler calls this
        /// now and then so posted messages (and a stop request) are not held up.
        /// </summary>
        protected void PeekMessages()
        {
            while (!Stopped)
            {
                OzThreadMessage msg;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return;
                    msg = queue.First.Value;
                    queue.RemoveFirst();
                }
                if (msg.MessageId == WM_QUIT)
                {
                    OnStopRequested();
                    Stopped = true;
                    return;
                }
                OnMessage(msg);
            }
        }

        /// <summary>
        /// The thread body: signals the start, handles messages until stopped, signals the stop.
        /// </summary>
        protected virtual void Execute()
        {
            Stopped = false;
            ModuleStarted.Set();
            OnStarted();
            while (!Stopped)
            {
                try
                {
                    GetMessages();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(ThreadName + ": " + e);
                }
            }
            ModuleStopped.Set();
        }

        // Called on the module thread when it is ready to process messages
        protected virtual void OnStarted()
        {
        }

        // Called on the module thread when it gets the quit message
        protected virtual void OnStopRequested()
        {
        }

        protected virtual void OnMessage(OzThreadMessage threadMessage)
        {
        }
    }
}

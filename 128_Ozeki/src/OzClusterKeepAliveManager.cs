using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Sends a keep-alive to every other computer of the cluster each interval. A computer that
    /// answers is Online, one that does not is Offline; the change of state is told through
    /// OnComputerBecameOnline and OnComputerBecameOffline (the cluster manager hands the master
    /// role on when the master goes offline).
    /// </summary>
    public class OzClusterKeepAliveManager
    {
        private static OzClusterKeepAliveManager _instance;
        private static readonly object _sync = new object();

        public static OzClusterKeepAliveManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterKeepAliveManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Time between two keep-alives to the same computer; a keep-alive may take as long.
        /// </summary>
        public static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);

        private readonly object _timerLock = new object();
        private Timer _timer;
        private int _inProgress;

        public event EventHandler<OzEventArgs<OzClusterComputer>> OnComputerBecameOnline;
        public event EventHandler<OzEventArgs<OzClusterComputer>> OnComputerBecameOffline;

        public bool IsRunning
        {
            get { return _timer != null; }
        }

        private OzClusterKeepAliveManager() { }

        /// <summary>
        /// Starts sending keep-alives (and the cluster service, so the others can reach this
        /// node); does nothing while it runs.
        /// </summary>
        public void Start()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    return;
                }
                _timer = new Timer(delegate { SendKeepAlives(); }, null, TimeSpan.Zero, Interval);
            }
            OzClusterHTTPServer.Instance.Start();
        }

        /// <summary>
        /// Stops sending keep-alives; a round under way is waited for (as long as its requests
        /// may take), so no state changes after this returns.
        /// </summary>
        public void Stop()
        {
            lock (_timerLock)
            {
                if (_timer == null)
                {
                    return;
                }
                using (ManualResetEvent stopped = new ManualResetEvent(false))
                {
                    if (_timer.Dispose(stopped))
                    {
                        stopped.WaitOne(Interval + Interval);
                    }
                }
                _timer = null;
            }
        }

        /// <summary>
        /// One round: a keep-alive to each other computer, its state set by the answer.
        /// </summary>
        public void SendKeepAlives()
        {
            if (Interlocked.CompareExchange(ref _inProgress, 1, 0) != 0)
            {
                return;
            }
            try
            {
                OzClusterComputer me = OzClusterComputerManager.Instance.MyComputer;
                if (me == null)
                {
                    return;
                }
                List<OzClusterComputer> others = OzClusterComputerManager.Instance.Select().Query().Where(x => x.ID != me.ID).ToList();
                foreach (OzClusterComputer computer in others)
                {
                    bool online = OzClusterManager.Instance.SendToComputer(computer, OzClusterManager.CLUSTER_MESSAGE_KEEPALIVE, "", (int)Interval.TotalSeconds);
                    SetState(computer, online ? OzComputerState.Online : OzComputerState.Offline);
                }
                me.State = OzComputerState.Online;
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Keep-alive failed: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _inProgress, 0);
            }
        }

        private void SetState(OzClusterComputer computer, OzComputerState state)
        {
            if (computer.State == state)
            {
                return;
            }
            computer.State = state;
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Computer " + computer + " is " + OzA_NiceTypeName.Get(state) + ".");
            OzEventArgs<OzClusterComputer> args = new OzEventArgs<OzClusterComputer>(computer);
            if (state == OzComputerState.Online)
            {
                OnComputerBecameOnline.Raise(this, args);
            }
            else
            {
                OnComputerBecameOffline.Raise(this, args);
            }
        }
    }
}

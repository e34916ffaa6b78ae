using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace Ozeki
{
    /// <summary>
    /// Raises OnTerminationSignalReceived once, on a background thread, when SIGTERM or SIGUSR1
    /// arrives.
    /// </summary>
    public class OzSIGTERMListener
    {
        public event System.EventHandler OnTerminationSignalReceived;

        UnixSignal[] _signals;
        Thread _signalListener;

        public OzSIGTERMListener()
        {
            _signals = new UnixSignal[] {new UnixSignal (Signum.SIGTERM), new UnixSignal (Signum.SIGUSR1)};
        }

        public void Start()
        {
            ThreadStart ts = new ThreadStart(WaitForSignal);
            _signalListener = new Thread(ts);
            // Thread.Abort is not supported on .NET, so Stop cannot end the wait: as a background
            // thread it ends with the process.
            _signalListener.IsBackground = true;
            _signalListener.Start();  
        }

        public void Stop()
        {
            if (_signalListener != null)
            {
                _signalListener = null;
            }
        }

        /// <summary>
        /// Blocks until any listed signal is delivered. Exceptions are swallowed so the thread ends
        /// quietly.
        /// </summary>
        void WaitForSignal()
        {
            try
            {
                UnixSignal.WaitAny(_signals);
                CallOnTerminationSignalReceived();
            }
            catch (System.Exception) {}
        }

        private void CallOnTerminationSignalReceived()
        {
            // Clears the thread reference first, so a later Stop does not abort the thread that is
            // raising the event.
            _signalListener = null;
            OnTerminationSignalReceived.Raise(this);
        }

    }
}

/*
 * Plays video from an AVReader by pulling one frame per tick of a timer that runs at the reader's
 * max frame rate, and sends each frame on as a video source. Init must run before Start, Stop or
 * Pause, because it creates the lock and the timer. Start, Pause and Stop drive the timer, and
 * _isStarted is switched through Interlocked so that a stop is reported once. When the reader
 * yields no frame or throws, the player stops itself and raises Stopped.
 */
using System;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.MonoSource;

namespace Ozeki.Media
{
    internal class VideoPlayer : VideoSender
    {
        #region Variables
        private AVReader _avReader;
        private FPSTimer _fpsTimer;
        /// <summary>
        /// Holds 1 while started and 0 otherwise. It is exchanged atomically, so Stop and the
        /// end-of-data path in a tick cannot both report the same stop.
        /// </summary>
        private int _isStarted;
        private int _disposed;
        private object _sync;
        #endregion

        #region Properties

        public bool IsPaused { get; private set; }

        public bool IsInitialized { get; private set; }

        #endregion

        #region Events

        public event EventHandler<EventArgs> Stopped;

        #endregion

        #region Methods

        #region Public Methods

        public void Init(AVReader aVReader)
        {
            _avReader = aVReader;
            IsInitialized = true;
            IsPaused = false;
            _sync = new object();
            _fpsTimer = new FPSTimer(_avReader.VideoFormat.MaxFramerate);
            _fpsTimer.Tick += fpsTimer_Tick;
        }

        public void Start()
        {
            // A second Start is ignored unless the player is paused, in which case it resumes the
            // timer.
            if (Interlocked.Exchange(ref _isStarted, 1) != 0 && !IsPaused)
            {
                return;
            }

            IsPaused = false;
            _fpsTimer.Start();
        }

        /// <summary>
        /// Before Start this only clears IsPaused. After Start it stops the timer but leaves
        /// _isStarted set, which is what lets Start resume.
        /// </summary>
        public void Pause()
        {
            if (_isStarted != 1)
            {
                IsPaused = false;
                return;
            }

            IsPaused = true;
            _fpsTimer.Stop();
        }

        /// <summary>
        /// Stopped is raised outside the lock, and only if this call actually switched the player
        /// out of the started state.
        /// </summary>
        public void Stop()
        {
            bool result;
            lock (_sync)
            {
                result = InternalStop();
            }

            if (result)
            {
                OnStopped();
            }
        }

        #endregion

        #region Private Methods

        private bool InternalStop()
        {
            if (Interlocked.Exchange(ref _isStarted, 0) != 1)
            {
                return false;
            }

            _fpsTimer.Stop();
            return true;
        }

        /// <summary>
        /// Each tick reads the next frame under the lock. An exception from the reader is swallowed
        /// and treated like the end of data. With no frame, the player stops and raises Stopped if
        /// it was still started. Each frame that is read is sent with timestamp 0 and the reader's
        /// format.
        /// </summary>
        private void fpsTimer_Tick(object sender, EventArgs e)
        {
            if (_disposed == 1)
            {
                return;
            }

            if (_isStarted == 0)
            {
                return;
            }

            byte[] rawData = null;
            bool stopped = false;
            lock (_sync)
            {
                try
                {
                    double realFrameRate;
                    rawData = _avReader.GetNextVideoData(out realFrameRate);
                }
                catch
                {
                }
            }

            if (rawData == null)
            {
                stopped = InternalStop();
            }
            if (stopped)
            {
                OnStopped();
                return;
            }

            if (rawData == null)
            {
                return;
            }

            VideoData vd = new VideoData(_avReader.VideoFormat, rawData, 0);
            SendMediaData(vd);
        }

        private void OnStopped()
        {
            var handler = Stopped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The exchange makes repeated Dispose calls return at once, and later ticks see
            // _disposed and do nothing.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            if (disposing && _fpsTimer != null)
            {
                _fpsTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;

namespace Ozeki.Media
{

    /// <summary>
    /// Class to capturing frames from video stream
    /// </summary>
    public abstract class FrameCaptureBase: VideoHandler
    {
        /// <summary>
        /// In timer mode Interval is in milliseconds, and in every-frame mode it is a count of
        /// frames to skip.
        /// </summary>
        private System.Timers.Timer _timer = null;
        
        /// <summary>
        /// Total number of frames that have been captured
        /// </summary>
        public int FramesCaptured { get; private set; }
        
        /// <summary>
        /// Interval of capturing frames
        /// </summary>
        public double Interval { get; private set; }
        
        /// <summary>
        /// Indicating frame capturing is running
        /// </summary>
        public bool IsRunning { get; private set; }

        private VideoData _data = null;
        private int _counter;
        private bool _everyFrame;
        private Stopwatch _frameClock;
        private TimeMapper _timeStamper;

        /// <summary>
        /// Event to indicate that frame capturing has stopped
        /// </summary>
        public event EventHandler OnStopped;
        /// <summary>
        /// Lets the first timer tick wait for the first frame when capture starts before any video
        /// has arrived.
        /// </summary>
        private ManualResetEventSlim _dataArrived = new ManualResetEventSlim(false);

        /// <summary>
        /// Constructor of FrameCaptureBase
        /// </summary>
        public FrameCaptureBase()
        {
            Init();
        }

        private void Init()
        {
            _timer = new System.Timers.Timer();
            Interval = 1;
            IsRunning = false;
            _counter = 0;
            _everyFrame = false;
            _frameClock = new Stopwatch();
            // 90000 is the standard clock rate for RTP video timestamps.
            _timeStamper = new TimeMapper() { ClockRate = 90000 };
            FramesCaptured = 0;
            _runningForDemand = false;
            _framesRequested = 0;
        }

        private static string[] GetFilesFrom(string searchFolder, IEnumerable<string> filters, bool isRecursive)
        {
            var filesFound = new List<string>();
            var searchOption = isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (var filter in filters)
            {
                filesFound.AddRange(Directory.GetFiles(searchFolder, string.Format("*.{0}", filter), searchOption));
            }
            return filesFound.ToArray();
        }

        /// <summary>
        /// Method to start capturing frames
        /// </summary>
        public void Start()
        {
            // A non-positive interval makes Start do nothing, and IsRunning stays false.
            if (Interval <= 0)
            {
                return;
            }

            if (IsRunning)
            {
                // Restarting stops without raising OnStopped, so listeners see only real stops.
                Stop(false);
            }

            _frameClock.Start();

            if (!_everyFrame)
            {
                // AutoReset is false, so each tick fires only once and FrameCaptured rearms the
                // timer after every captured frame.
                _timer = new System.Timers.Timer() { AutoReset = false };
                _timer.Elapsed += SendFrame;
                _timer.Interval = Interval;
                _timer.Start();
            }

            IsRunning = true;
        }

        /// <summary>
        /// Method to start frame capturing with specific number of frames and the given interval in milliseconds
        /// </summary> 
        /// <param name="frames"></param>
        /// <param name="interval"></param>
        public void StartForSpecificFrameNum(int frames, double interval)
        {
            SetInterval(interval);

            // Demand mode stays set after the requested count is reached, so later starts also
            // stop once FramesCaptured reaches that count.
            _runningForDemand = true;
            _framesRequested = frames;
            Start();
        }

        /// <summary>
        /// Method to stop frame capturing
        /// </summary>
        /// <param name="raiseEvent"></param> 
        public void Stop(bool raiseEvent = true)
        {
            // In every-frame mode no timer is running, so only the clock and the counter are
            // reset.
            if (!_everyFrame)
            {
                _timer.Stop();
                _timer.Elapsed -= SendFrame;
            }

            _frameClock.Stop();

            IsRunning = false;
            // FramesCaptured is not reset here, so in demand mode the count carries over between
            // runs.
            _counter = 0;
            
            if (raiseEvent)
            {
                CallOnStopped();
            }
        }

        private void ReStart()
        {
            // Changing the interval while stopped only stores the value, and the next Start uses
            // it.
            if (!IsRunning)
            {
                return;
            }

            Stop(false);
            Start();
        }

        /// <summary>
        /// Method to handle video data
        /// </summary> 
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            if (IsRunning)
            {
                if (_data == null)
                {
                    // Signalled only for the first frame, which wakes a timer tick that is waiting
                    // for data.
                    _dataArrived.Set();
                }

                _data = data;

                if (!_everyFrame)
                {
                    return;
                }

                // Once the counter reaches Interval the frame is sent. With Interval 2, frames 0,
                // 1 and 2 raise the counter and the fourth frame is sent, so one frame in every
                // three goes out.
                if (_counter >= Interval)
                {
                    SendData(_data);
                    FrameCaptured(_data);
                    _counter = 0;
                }
                else
                {
                    _counter++;
                }
            }
            else
            {
                // While capture is stopped, every frame passes through unchanged.
                SendData(data);
            }
        }

        private void SendFrame(object sender, ElapsedEventArgs e)
        {
            if (_data == null)
            {
                // If no frame arrives within one second of the tick, capture stops and OnStopped
                // is raised.
                if (!_dataArrived.Wait(1000))
                {
                    Stop(true);
                    return;
                }
            }

            // The latest frame is sent again on each tick even if no new frame has arrived since,
            // so the output rate follows the timer and not the source.
            FrameCaptured(_data);
            SendData(_data);
        }

        /// <summary>
        /// Automatically send frame at every arrived frame
        /// </summary> 
        /// <param name="frame"></param> 
        public void SetInterval(int frame = 0)
        {
            // Switching to every-frame mode stops the timer but not the stopwatch, and IsRunning
            // keeps its value.
            _everyFrame = true;
            _counter = 0;

            if (frame > 0)
            {
                Interval = frame;
            }

            if (_timer.Enabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Method to send a frame every given sec / given frame
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="sec"></param>
        public void SetInterval(double frame, double sec)
        {
            if (frame > 0 && sec > 0)
            {
                // For example 5 frames per 2 seconds gives an interval of 2000 / 5 = 400 ms.
                Interval = (sec * 1000) / frame;
                _everyFrame = false;
            }

            ReStart();
        }

        /// <summary>
        /// Method to send a frame every given timespan
        /// </summary>
        /// <param name="time"></param>
        public void SetInterval(TimeSpan time)
        {
            if (time.Ticks > 0)
            {
                Interval = time.TotalMilliseconds;
                _everyFrame = false;
            }

            ReStart();
        }

        /// <summary>
        /// Method to send a frame every given millisec
        /// </summary>
        /// <param name="time_ms"></param>
        public void SetInterval(double time_ms)
        {
            if (time_ms > 0)
            {
                Interval = time_ms;
                _everyFrame = false;
            }

            ReStart();
        }

        /// <summary>
        /// Method to release resources related to frame capturing
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            Dispose();
            base.Dispose(disposing);
        }

        private void Dispose()
        {
            if (_timer != null)
            {
                _timer.Elapsed -= SendFrame;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
                base.Dispose();
            }

        }

        /// <summary>
        /// Mirror image of video data
        /// </summary> 
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bytesPerPixel"></param>
        /// <returns></returns>
        public static byte[] FlipData(byte[] data, int width, int height, int bytesPerPixel = 0)
        {
            try
            {
                //Default
                if (bytesPerPixel == 0)
                {
                    // A value of 0 means 3 bytes per pixel, as used for RGB24.
                    bytesPerPixel = 3;
                }

                var rowSize = width * bytesPerPixel;
                var flippedData = new byte[data.Length];

                for (var fromIndex = 0; fromIndex < height; fromIndex++)
                {
                    // Row i of the output is copied from row height-1-i counted from the end of
                    // the buffer, which flips the image upside down. Any padding is assumed to sit
                    // at the front of the buffer.
                    Array.Copy(data, data.Length - (rowSize * fromIndex) - rowSize, flippedData, fromIndex * rowSize, rowSize);
                }

                return flippedData;
            }
            catch (Exception)
            {
                // A buffer shorter than width * height * bytesPerPixel makes the copy throw, and
                // the method then returns null.
                return null;
            }
        }

        private void CallOnStopped()
        {
            OnStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Method to handle data when frame is captured
        /// </summary>
        /// <param name="data"></param>
        protected virtual void CallOnFrameCaptured(VideoData data)
        {

        }

        private bool _runningForDemand;
        private int _framesRequested;

        private void FrameCaptured(VideoData data)
        {
            CallOnFrameCaptured(data);

            // The count is raised after the subclass hook, so the hook still sees the count from
            // before this frame.
            FramesCaptured++;

            if (_runningForDemand)
            {
                if (FramesCaptured >= _framesRequested)
                {
                    Stop(true);
                    return;
                }
            }

            // Rearms the one-shot timer, so the gap between ticks is the interval plus the time
            // taken to handle the frame.
            if (!_everyFrame)
            {
                _timer.Start();
            }
        }
    }
}

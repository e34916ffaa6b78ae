/*
 * Grabs frames from one screen, or from a fixed rectangle of the desktop, on a WinForms timer.
 * Each frame is sent as timestamped 24-bit video through the VideoSender base, and ScreenUpdated
 * is then raised with the same bitmap. Each tick runs GetFrame, which copies the screen area,
 * optionally draws the mouse cursor, and scales to DesiredResolution when that differs from the
 * desktop size. Start and Stop only toggle the timer; the frame clock is started once and keeps
 * running, so timestamps grow by the real time between frames, pauses included. SaveAllScreens is
 * a separate one-off grab of the whole virtual desktop.
 */
using Ozeki.Common;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#nullable enable
namespace Ozeki.Media
{
    /// <summary>
    /// Matches the native cursor information layout field by field, so sequential layout is
    /// required for GetCursorInfo to fill it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CURSORINFO
    {
        public Int32 cbSize;
        public Int32 flags;
        public IntPtr hCursor;
        public POINTAPI ptScreenPos;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINTAPI
    {
        public Int32 x;
        public Int32 y;
    }

    public class ScreenCapture : VideoSender
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool GetCursorInfo(out CURSORINFO pci);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool DrawIcon(IntPtr hDC, int X, int Y, IntPtr hIcon);

        /// <summary>
        /// Compared by equality with flags, so the cursor is drawn only when flags holds exactly
        /// this value.
        /// </summary>
        const Int32 CURSOR_SHOWING = 0x00000001;

        /// <summary>
        /// A WinForms timer raises Tick on the thread whose message loop created it, so captures
        /// and sends run on that thread.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        private Stopwatch _frameClock;
        private TimeMapper _timeMapper;
        /// <summary>
        /// Holds the elapsed milliseconds at the previous frame; it starts at 0, so the first
        /// frame's delta is the time since Start.
        /// </summary>
        private long _lastMillisec;
        private bool _isStarted;

        /// <summary> Stream FPS of desktops. </summary>
        private ScreenCaptureFPS _streamFps;
        /// <summary>
        /// True when both sides of Rectangle are 0, which means the whole selected screen is
        /// captured.
        /// </summary>
        private bool _isRectangleDefault;
        private Rectangle _captureRectangle;
        private Screen? _screen;

        /// <summary>
        /// Event when the screen is updated.
        /// </summary>
        public event EventHandler<ScreenCaptureArgs>? ScreenUpdated;
        private void OnScreenUpdated(Bitmap screen)
        {
            if (ScreenUpdated != null)
                ScreenUpdated(this, new ScreenCaptureArgs(screen));
        }
        /// <summary>
        /// The fps capture of the screen.
        /// </summary>
        public ScreenCaptureFPS CaptureFPS
        {
            get { return _streamFps; }
            set
            {
                _streamFps = value;

                // Each interval is 1000 ms divided by the rate and rounded down; for example, 15
                // fps gives 66 ms, which is about 15.2 fps. A value not listed keeps the previous
                // interval.
                switch (value)
                {
                    case ScreenCaptureFPS.Fps_1:
                        _timer.Interval = 1000;
                        break;
                    case ScreenCaptureFPS.Fps_5:
                        _timer.Interval = 200;
                        break;
                    case ScreenCaptureFPS.Fps_10:
                        _timer.Interval = 100;
                        break;
                    case ScreenCaptureFPS.Fps_15:
                        _timer.Interval = 66;
                        break;
                    case ScreenCaptureFPS.Fps_20:
                        _timer.Interval = 50;
                        break;
                    case ScreenCaptureFPS.Fps_25:
                        _timer.Interval = 40;
                        break;
                    case ScreenCaptureFPS.Fps_30:
                        _timer.Interval = 33;
                        break;
                }
            }
        }

        /// <summary>
        /// The capturing area of the screen.
        /// If empty, capture full screen.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return _captureRectangle; }
            set
            {
                _captureRectangle = value;
                // Only a rectangle with both sides 0 counts as full screen; a rectangle with just
                // one side 0 is taken as a real capture area. The rectangle's X and Y are desktop
                // coordinates, not offsets within the chosen screen.
                if (value.Width == 0 && value.Height == 0)
                {
                    _isRectangleDefault = true;
                }
                else
                    _isRectangleDefault = false;
            }
        }
        /// <summary>
        /// The mode to capture the screen.
        /// </summary>
        public ScreenCaptureMode Mode { get; set; }
        /// <summary>
        /// Returns all available screens.
        /// </summary>
        public static Screen[] Screens
        {
            get { return Screen.AllScreens; }
        }
        /// <summary>
        /// When CyneTraWindows.IsRunningOnWindows() is false, the grab falls back to a 640 by 480
        /// area at the origin. Otherwise it covers the virtual desktop across all monitors, whose
        /// left and top can be negative when a monitor sits left of or above the primary one. The
        /// caller owns the returned bitmap.
        /// </summary>
        public static Bitmap SaveAllScreens()
        {
            int width = Convert.ToInt32(640);
            int height = Convert.ToInt32(480);
            int left = Convert.ToInt32(0);
            int top = Convert.ToInt32(0);

            if (CyneTraWindows.IsRunningOnWindows())
            {
                width = Convert.ToInt32(System.Windows.SystemParameters.VirtualScreenWidth);
                height = Convert.ToInt32(System.Windows.SystemParameters.VirtualScreenHeight);
                left = Convert.ToInt32(System.Windows.SystemParameters.VirtualScreenLeft);
                top = Convert.ToInt32(System.Windows.SystemParameters.VirtualScreenTop);
            }

            Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(left, top, 0, 0, image.Size);
            }

            return image;
        }

        #region Constructor and destructor
        /// <summary>
        /// Screen capture that uses the given screen, or the primary screen if none is given.
        /// </summary>
        /// <param name="screen">The screen to capture.</param>
        public ScreenCapture(Screen? screen = null)
        {
            if (screen == null)
                _screen = Screen.PrimaryScreen;
            else
                _screen = screen;
            

            DesktopResolution = new OzResolution();
            _timeMapper = new TimeMapper();
            _frameClock = new Stopwatch();

            // The timer must exist before CaptureFPS is assigned, because the setter writes the
            // timer's interval; 20 fps gives 50 ms.
            _timer = new System.Windows.Forms.Timer();
            _timer.Tick += timer_Tick;
            CaptureFPS = ScreenCaptureFPS.Fps_20;
            _isStarted = false;

            // An empty rectangle selects full-screen capture.
            Rectangle = new Rectangle(Point.Empty, Size.Empty);
            Mode = ScreenCaptureMode.CursorAndScreen;
            DesktopResolution = new OzResolution(_screen.Bounds.Width, _screen.Bounds.Height);
        }
        /// <summary>
        /// Destructor that releases all the resources.
        /// </summary>
        ~ScreenCapture()
        {
            _timeMapper = null;
            _frameClock = null;
            if (_timer != null)
            {
                _timer.Tick -= timer_Tick;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Starts the video send.
        /// </summary>
        public void Start()
        {
            // Start and Stop are guarded by _isStarted, so repeated calls are ignored.
            if (_isStarted)
                return;

            _timer.Start();
            _frameClock.Start();
            _isStarted = true;
        }
        /// <summary>
        /// Stops the video send.
        /// </summary>
        public void Stop()
        {
            if (!_isStarted)
                return;

            // Only the timer stops. The frame clock keeps counting, so the first frame after a
            // restart carries the whole pause in its timestamp delta.
            _timer.Stop();
            _isStarted = false;
        }
        #endregion
        #region Resolution properties
        private OzResolution _desiredResolution;
        private bool _resChanged;
        /// <summary>
        /// The resolution the captured image is scaled to.
        /// </summary>
        public OzResolution DesiredResolution
        {
            get { return _desiredResolution; }
            set
            {
                _desiredResolution = value;
                // The scaling flag is decided only here, against the desktop size at that moment,
                // and later desktop size updates in GetFrame do not recompute it. A custom
                // Rectangle is scaled only if the desired size differs from the full desktop size.
                if (_desiredResolution.Width != DesktopResolution.Width ||
                   _desiredResolution.Height != DesktopResolution.Height)
                {
                    _resChanged = true;
                }
                else _resChanged = false;
            }
        }
        /// <summary>
        /// The horizontal and vertical resolution of the desktop.
        /// </summary>
        public OzResolution DesktopResolution { get; private set; }
        #endregion
        #region Methods

        void timer_Tick(object? sender, EventArgs e)
        {
            Bitmap image = GetFrame();
            #region Send the received sample
            var imageResolution = new OzResolution(image.Width, image.Height);
            var format = new VideoFormat(VideoType.Bitmap, imageResolution, OzPixelFormat.Format24bppRgb);
            // The declared format is 24-bit RGB while the captured bitmap is 32-bit, so the pixels
            // are converted before sending.
            var bytes = ImageToByteArray.ArgbToRbg(ImageToByteArray.Convert32(image));

            // Calculation of the timestamp.
            long thisMillisec = _frameClock.ElapsedMilliseconds;
            // For example, ticks at 1000 ms and 1050 ms give a delta of 50, which advances the
            // mapped external time by 50.
            long millisecdelta = thisMillisec - _lastMillisec;
            _lastMillisec = thisMillisec;
            _timeMapper.IncrementExternalTime((int)millisecdelta);
            var timestamp = _timeMapper.ExternalTime;

            var args = new VideoData(format, bytes, timestamp);
            SendMediaData(args);
            #endregion
            // The bitmap is handed to subscribers after sending and is not disposed here.
            OnScreenUpdated(image);
        }
        private Bitmap GetFrame()
        {
            CURSORINFO currentCursor = new CURSORINFO();
            // Refreshed on each frame, so a changed screen resolution sets the size of the next
            // full-screen capture.
            DesktopResolution = new OzResolution(_screen.Bounds.Width, _screen.Bounds.Height);
            Bitmap image;
            
            int X, Y;
            Size CaptureSize;
            if (_isRectangleDefault)
            {
                // Screen bounds are in desktop coordinates, so a secondary screen's origin can be
                // nonzero, such as 1920,0 for a monitor to the right of a 1920-wide primary.
                X = _screen.Bounds.X;
                Y = _screen.Bounds.Y;
                image = new Bitmap(DesktopResolution.Width, DesktopResolution.Height);
                CaptureSize = image.Size;
            }
            else
            {
                X = Rectangle.X;
                Y = Rectangle.Y;
                image = new Bitmap(Rectangle.Width, Rectangle.Height);
                CaptureSize = Rectangle.Size;
            }
            using (Graphics graphics = Graphics.FromImage(image))
            {
                switch (Mode)
                {
                    case ScreenCaptureMode.CursorAndScreen:
                        graphics.CopyFromScreen(X, Y, 0, 0, CaptureSize, CopyPixelOperation.SourceCopy);

                        // The Win32 call requires cbSize to be set to the struct size before it
                        // fills in the other fields.
                        currentCursor.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

                        if (GetCursorInfo(out currentCursor))
                        {
                            if (currentCursor.flags == CURSOR_SHOWING)
                            {
                                // The cursor is drawn at its screen coordinates offset by the
                                // capture origin.
                                DrawIcon(graphics.GetHdc(), currentCursor.ptScreenPos.x - X, currentCursor.ptScreenPos.y - Y, currentCursor.hCursor);
                                // The device context taken by GetHdc must be released before the
                                // Graphics object is used again or disposed.
                                graphics.ReleaseHdc();
                            }
                        }
                        break;
                    case ScreenCaptureMode.Cursor:
                        // Cursor mode skips the screen copy, so only the cursor is drawn onto the
                        // blank bitmap.
                        currentCursor.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

                        if (GetCursorInfo(out currentCursor))
                        {
                            if (currentCursor.flags == CURSOR_SHOWING)
                            {
                                // For example, a cursor at 2000,300 with a capture origin of
                                // 1920,0 is drawn at 80,300.
                                DrawIcon(graphics.GetHdc(), currentCursor.ptScreenPos.x - X, currentCursor.ptScreenPos.y - Y, currentCursor.hCursor);
                                graphics.ReleaseHdc();
                            }
                        }
                        break;
                    case ScreenCaptureMode.Screen:
                        graphics.CopyFromScreen(X, Y, 0, 0, CaptureSize, CopyPixelOperation.SourceCopy);
                        break;
                }
            }
            // When scaled, a new bitmap is returned and the unscaled capture is disposed.
            if (_resChanged)
            {
                // Resampling goes straight to the desired width and height, without keeping the
                // aspect ratio.
                Bitmap scaled = new Bitmap(image, DesiredResolution.Width, DesiredResolution.Height);
                image.Dispose();
                return scaled;
            }
            else
                return image;
        }
        #endregion
    }
}

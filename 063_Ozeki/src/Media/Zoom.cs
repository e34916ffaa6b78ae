/*
 * Digital zoom stage in a video pipeline. Frames pass through unchanged until In or Out moves the
 * factor off 1; after that, each frame is cropped to 1/Factor of its size around a centre shifted
 * by X and Y, scaled back up and sent on. Pan offsets change through AbsoluteMove, or every 50 ms
 * from a timer started by ContinouesMove, and the X and Y setters clamp them against the last
 * zoomed frame's size. Start must be called before any zoom takes effect.
 */
using Ozeki.Media;
using System.Drawing;
using Ozeki.Camera;
using System.Drawing.Imaging;
using System.Timers;

namespace Ozeki.Media
{
    public class Zoom : Ozeki.Media.VideoHandler
    {
        private System.Timers.Timer _timer;
        private int _maxX;
        private int _maxY;
        private BitmapConverter _bitmapConverter;
        private int _x;
        private int _y;
        private double _factor;
        private ZoomDirection _direction;
        private int _distance;

        public bool IsRunning { get; private set; }

        public bool IsDefault { get; private set; }

        protected int X
        {
            get { return _x; }
            set
            {
                // Clamps the offset so the crop stays inside the frame. With _maxX 640 and Factor
                // 2, the centre offset is 320/2 = 160, so any value above 160 becomes 160, any
                // value below -160 becomes -160, and values in between are kept.
                var temp = (int) (_maxX - _maxX/Factor)/2 + value;
                if (_maxX - temp < _maxX/Factor)
                {
                    _x = (int) (_maxX - _maxX/Factor)/2;
                }
                else if (temp < 0)
                {
                    _x = -(temp - value);
                }
                else _x = value;
            }
        }

        protected int Y
        {
            get { return _y; }
            set
            {
                // Same clamping as X, but using _maxY. Before any zoomed frame, _maxY is 0, so
                // every offset collapses to 0.
                var temp = (int) (_maxY - _maxY/Factor)/2 + value;
                if (_maxY - temp < _maxY/Factor)
                {
                    _y = (int) (_maxY - _maxY/Factor)/2;
                }
                else if (temp < 0)
                {
                    _y = -(temp - value);
                }
                else _y = value;
            }
        }

        public Zoom()
        {
            _timer = new System.Timers.Timer();
            _timer.Elapsed += timer_Elapsed;
            _timer.Interval = 50;
            Factor = 1;
            IsDefault = true;
            _bitmapConverter = new BitmapConverter();
        }

        /// <summary>
        /// Stops and disposes the timer when the object is collected.
        /// </summary>
        ~Zoom()
        {
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread; each tick pans by _distance in
        /// _direction.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AbsoluteMove(_direction, _distance);
        }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Records the frame size first, so that later X and Y changes are clamped against the
        /// current frame.
        /// </summary>
        public override void OnDataReceived(object sender, VideoData data)
        {
            if (IsRunning && !IsDefault)
            {
                _maxX = data.Format.Width;
                _maxY = data.Format.Height;
                var zoomed = ZoomedImage(data);
                SendData(zoomed);
            }
            else
            {
                SendData(data);
            }
        }

        /// <summary>
        /// Stops any continuous pan and resets factor and offsets, so frames pass through untouched
        /// again.
        /// </summary>
        public void Default()
        {
            StopMovement();
            Factor = 1;
            X = 0;
            Y = 0;
            IsDefault = true;
        }

        public void In()
        {
            Factor = Factor + 1;
            IsDefault = false;
        }

        /// <summary>
        /// Stepping down from Factor 2 reaches 1, which triggers a full reset through Default.
        /// </summary>
        public void Out()
        {
            Factor = Factor - 1;
            IsDefault = false;
            if (Factor <= 1)
            {
                Default();
            }
        }

        public double Factor
        {
            get { return _factor; }
            // Zero or negative factors become 1, which keeps the divisions in the crop maths
            // valid.
            set { _factor = value <= 0 ? 1 : value; }
        }


        /// <summary>
        /// Example at 640x480 with Factor 2: the crop is 320x240 starting at (160 + X, 120 + Y),
        /// falls back to the centred position if it would run past the right or bottom edge, and is
        /// pinned to 0 if negative. The crop is then scaled back to 640x480, keeping the original
        /// format and timestamp.
        /// </summary>
        private VideoData ZoomedImage(VideoData data)
        {
            Image image = ToImage(data);
            int x = (int) ((image.Width - image.Width/Factor)/2) + X;
            if (image.Width - x < image.Width/Factor)
            {
                x = (int) (_maxX - _maxX/Factor)/2;
            }
            else if (x < 0)
            {
                x = 0;
            }

            int y = (int) ((image.Height - image.Height/Factor)/2) + Y;
            if (image.Height - y < image.Height/Factor)
            {
                y = (int) ((image.Height - image.Height/Factor)/2);
            }
            else if (y < 0)
            {
                y = 0;
            }

            int w = (int) ((image.Width)/Factor);
            int h = (int) ((image.Height)/Factor);

            Rectangle source = (new Rectangle(x, y, w, h));
            Bitmap part = (new Bitmap(w, h, PixelFormat.Format24bppRgb));

            using (Graphics graphics = Graphics.FromImage(part))
            {
                graphics.DrawImage(image, 0, 0, source, GraphicsUnit.Pixel);
            }

            Bitmap scaled = new Bitmap(part, new Size(image.Width, image.Height));
            part.Dispose();
            // The scaled bitmap is turned back into frame bytes with the ImageToByteArray helpers,
            // and both temporary bitmaps are disposed.
            byte[] value = ImageToByteArray.ArgbToRbg(ImageToByteArray.Convert32(scaled));
            scaled.Dispose();
            return new VideoData(data.Format, value, data.Timestamp);
        }

        /// <summary>
        /// Starts repeated panning by distance every 50 ms until StopMovement or Default is called.
        /// </summary>
        public void ContinouesMove(ZoomDirection direction, int distance = 10)
        {
            _direction = direction;
            _distance = distance;
            _timer.Start();
        }

        public void StopMovement()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Up and Bottom change Y, Left and Right change X, and the diagonals change both; every
        /// change passes through the clamping setters.
        /// </summary>
        public void AbsoluteMove(ZoomDirection direction, int factor = 50)
        {
            switch (direction)
            {
                case ZoomDirection.Up:
                    Y = Y - factor;
                    break;
                case ZoomDirection.Bottom:
                    Y = Y + factor;
                    break;
                case ZoomDirection.Right:
                    X = X + factor;
                    break;
                case ZoomDirection.Left:
                    X = X - factor;
                    break;
                case ZoomDirection.BottomLeft:
                    X = X - factor;
                    Y = Y + factor;
                    break;
                case ZoomDirection.BottomRight:
                    X = X + factor;
                    Y = Y + factor;
                    break;
                case ZoomDirection.UpLeft:
                    X = X - factor;
                    Y = Y - factor;
                    break;
                case ZoomDirection.UpRight:
                    X = X + factor;
                    Y = Y - factor;
                    break;
            }
        }

        /// <summary>
        /// Re-initialises the converter for each frame's size, always treating the bytes as 24-bit
        /// RGB.
        /// </summary>
        private Image ToImage(VideoData data)
        {
            _bitmapConverter.Init(data.Format.Width, data.Format.Height, PixelFormat.Format24bppRgb);
            Image copy = _bitmapConverter.ByteArrayToObject(data.Data);

            return copy;
        }
    }
}

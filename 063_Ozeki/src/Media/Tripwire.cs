using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a component that can detect movements on a marked line
    /// </summary>
    public class Tripwire : VideoHandler
    {
        /// <summary>
        /// Line endpoints in image pixel coordinates. Both start at (0,0), so detection is skipped
        /// until SetPoints gives two distinct points.
        /// </summary>
        private Point _p1, _p2;

        /// <summary>
        /// Last frame received, running or not. The preset SetPoints overload reads its width and
        /// height, so presets do nothing until a frame has arrived.
        /// </summary>
        private VideoData _data;
        /// <summary>
        /// Frames seen since the detector last ran. Detection resets it to 0 each time ProcessFrame
        /// is called.
        /// </summary>
        private int _counter;

        private int _width;
        private int _height;
        private int _fps;
        private int _fpsCount;

        /// <summary>
        /// Set after the first detector pass. Until then the skipped frames go out untouched,
        /// because there is no motion mask to highlight yet.
        /// </summary>
        private bool _checkedFirst;

        /// <summary>
        /// Gets or sets whether the motion detection is running
        /// </summary>
        public bool IsRunning { get; private set; }

        private Color _lineColor = Color.Red;
        /// <summary>
        /// Gets or sets the color of the line in the video
        /// </summary>
        public Color LineColor
        {
            get => _lineColor;
            set => _lineColor = value;
        }

        /// <summary>
        /// Gets or sets a value indicating in what position is the tripwire and how is it configured.
        /// </summary>
        public TripwireLine Line { get; set; }

        /// <summary>
        /// This default is replaced by 5 in InitializeDetector, which the constructor calls.
        /// </summary>
        private int _detectionFps = 30;
        /// <summary>
        /// Gets or sets the speed of motion detection in fps value. (If you set it to 10, the motion detection
        /// will process every third frame in a 30 fps video.) 
        /// </summary>
        public int DetectionFps
        {
            get => _detectionFps;
            // Zero and negative values are ignored, which keeps the division in Detection away
            // from a zero divisor.
            set { if (value > 0) { _detectionFps = value; } }
        }

        /// <summary>
        /// Gets or sets the sensitivy number for the detection, which measures the intensity of
        /// a pixels change. For lower sensitivity values 
        /// the components will be able to detect smaller motions, but this can cause false detections
        /// </summary>
        public int PixelIntensitySensitivy
        {
            get => _tripwireDetector.PixelIntensitySensitivy;
            set => _tripwireDetector.PixelIntensitySensitivy = value;
        }

        /// <summary>
        /// Gets or sets the amount of detectable pixel motions. For lower values the components will be able to detect 
        /// smaller motions, but this can cause false detections.
        /// </summary>
        public double PixelAmountSensitivy
        {
            get => _tripwireDetector.PixelAmountSensitivy;
            set => _tripwireDetector.PixelAmountSensitivy = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the motions are highlighted in the video.
        /// </summary>
        public HighlightMotion HighlightMotion
        {
            get => _tripwireDetector.HighlightMotion;
            set => _tripwireDetector.HighlightMotion = value;
        }

        /// <summary>
        /// Gets or sets the color of the detected motion
        /// </summary>
        public Color MotionColor { get => _tripwireDetector.MotionColor; set => _tripwireDetector.MotionColor = value; }

        /// <summary>
        /// Occurs when motions begin to cross the line
        /// </summary>
        public event EventHandler<TripwireMotionCrossedArgs> TripwireMotionEnteredToLine;
        /// <summary>
        /// Occurs when motions are lefting the line
        /// </summary>
        public event EventHandler<TripwireMotionCrossedArgs> TripwireMotionLeaveFromLine;
        /// <summary>
        /// Occurs when the position of the drawn line is changed
        /// </summary>
        public event EventHandler<TripwirePositionChangeArgs> LinePositionChanged;
        /// <summary>
        /// Occurs when a motion is detected
        /// </summary>
        public event EventHandler<TripwireMotionDetectedArgs> TripwireMotionDetected;

        private void OnLinePositionChanged(TripwirePositionChangeArgs changeArgs)
        {
            LinePositionChanged?.Invoke(this, changeArgs);
        }

        /// <summary>
        /// Creates a Tripwire object
        /// </summary>
        public Tripwire()
        {
            // Must run before anything else, because the sensitivity and highlight properties
            // forward to _tripwireDetector and would fail while it is null.
            InitializeDetector();
            Line = new TripwireLine();
        }

        /// <summary>
        /// Starts the motion detection
        /// </summary>
        public void Start()
        {
            // Handlers are added on every Start. Calling Start twice without a Stop in between
            // raises each event twice per detection.
            IsRunning = true;

            _tripwireDetector.TripwireMotionEnterToLine += TripwireDetectorTripwireMotionEnterToLine;
            _tripwireDetector.TripwireMotionLeaveFromLine += TripwireDetectorTripwireMotionLeaveFromLine;
            _tripwireDetector.TripwireMotionDetected += TripwireDetectorMotionDetection;
        }

        /// <summary>
        /// Stops the motion detection
        /// </summary>
        public void Stop()
        {
            IsRunning = false;

            _tripwireDetector.TripwireMotionEnterToLine -= TripwireDetectorTripwireMotionEnterToLine;
            _tripwireDetector.TripwireMotionLeaveFromLine -= TripwireDetectorTripwireMotionLeaveFromLine;
            _tripwireDetector.TripwireMotionDetected -= TripwireDetectorMotionDetection;

            // Dropping the background model means the first frame after a restart only seeds a new
            // background and reports no motion.
            _tripwireDetector.Reset();
        }
        
        /// <inheritdoc />
        public override void OnDataReceived(object sender, VideoData data)
        {
            // Stored even when stopped, so a preset line can be set before Start.
            _data = data;
            if (IsRunning)
            {
                VideoData detectionData = Detection(data);
                var resultData = AddLineToData(detectionData);
                // Keeps the incoming format and timestamp but replaces the bytes with the drawn
                // frame. ImgToByteArray yields null if the image cannot be saved.
                SendData(new VideoData(data.Format, resultData, data.Timestamp));
            }
            else
            {
                SendData(data);
            }
        }

        private byte[] AddLineToData(VideoData data)
        {
            // Draws on a fresh image built from the frame. The incoming buffer is not modified,
            // and the Pen is not disposed.
            using (Image img = new Snapshot(data).ToImage())
            {
                using (Graphics graphics = Graphics.FromImage(img))
                {
                    graphics.DrawLine(new Pen(LineColor, Line.LineWidth), _p1, _p2);
                }
                return ImgToByteArray(img);
            }
        }

        /// <summary>
        /// Sets two points of the line to presets
        /// </summary>
        /// <param name="line">presetted line desired</param>
        public void SetPoints(TripwireLinePosition line)
        {
            // Presets need the frame size, so without a received frame this returns without
            // raising LinePositionChanged.
            if (_data == null)
                return;

            switch (line)
            {
                case TripwireLinePosition.HorizontalCenter:
                    _p1.X = 0;
                    _p1.Y = _data.Format.Height / 2;
                    // The far endpoint uses Width rather than Width - 1, so it lies one pixel past
                    // the last column. For a 640x480 frame the horizontal preset runs from (0,240)
                    // to (640,240).
                    _p2.X = _data.Format.Width;
                    _p2.Y = _data.Format.Height / 2;
                    break;
                case TripwireLinePosition.VerticalCenter:
                    _p1.X = _data.Format.Width / 2;
                    _p1.Y = 0;
                    _p2.X = _data.Format.Width / 2;
                    _p2.Y = _data.Format.Height;
                    break;
                case TripwireLinePosition.MainDiagonal:
                    _p1.X = 0;
                    _p1.Y = 0;
                    _p2.X = _data.Format.Width;
                    _p2.Y = _data.Format.Height;
                    break;
                case TripwireLinePosition.SubDiagonal:
                    _p1.X = 0;
                    _p1.Y = _data.Format.Height;
                    _p2.X = _data.Format.Width;
                    _p2.Y = 0;
                    break;
                default:
                    break;
            }
            // Raised for every value, including the default case where the points did not change.
            OnLinePositionChanged(new TripwirePositionChangeArgs(_p1, _p2));
        }

        /// <summary>
        /// Sets the posiotions of 2 points of the drawn line
        /// </summary>
        /// <param name="p1">position of the first point</param>
        /// <param name="p2">position of the second point</param>
        public void SetPoints(Point p1, Point p2)
        {
            // A zero-length line is refused and the previous points are kept, because Detection
            // skips frames whose endpoints are equal.
            if (p1.Equals(p2))
                return;

            _p1 = p1;
            _p2 = p2;

            OnLinePositionChanged(new TripwirePositionChangeArgs(_p1, _p2));
        }

        private static byte[] ImgToByteArray(Image img)
        {
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    // Saving as BMP gives a 54-byte file header followed by bottom-up 24-bit rows.
                    // The next two steps turn that into top-down raw RGB24.
                    img.Save(mStream, ImageFormat.Bmp);

                    // The flip copies rows from the end of the buffer, so the header ends up after
                    // the last row. The truncation below then removes it.
                    byte[] data = FlipData(mStream.ToArray(), img.Width, img.Height);

                    // Drops those trailing 54 header bytes. For 640x480 the saved file is 921,654
                    // bytes and 921,600 are kept.
                    byte[] result = new byte[data.Length - 54];
                    Array.Copy(data, 0, result, 0, result.Length);

                    return result;
                }
            }
            catch (Exception)
            { }
            return null;
        }

        private static byte[] FlipData(byte[] data, int width, int height)
        {
            try
            {
                // Assumes there is no BMP row padding, which holds only when width * 3 is a
                // multiple of 4.
                int stride = width * 3;
                byte[] flipedData = new byte[data.Length];
                for (int i = 0; i < height; i++)
                {
                    // Output row i takes the i-th row counted from the end of the input. Any bytes
                    // before the last height rows, such as the header, stay zero at the end of the
                    // result.
                    Array.Copy(data, data.Length - stride * i - stride, flipedData,
                        i * stride, stride);
                }
                return flipedData;
            }
            catch (Exception)
            { }
            return data;
        }

        private VideoData Detection(VideoData data)
        {
            _counter++;

            _width = data.Format.Width;
            _height = data.Format.Height;
            // Frame rate comes from the format's MaxFramerate, truncated to an integer.
            _fps = (int)data.Format.MaxFramerate;

            AForge.Point p1 = new AForge.Point(_p1.X, _p1.Y);
            AForge.Point p2 = new AForge.Point(_p2.X, _p2.Y);

            if (p1.Equals(p2))
                return data;

            AForge.Math.Geometry.LineSegment segement = new AForge.Math.Geometry.LineSegment(p1, p2);

            // The detector reads this segment when it measures how far changed pixels are from the
            // line.
            Line.Line = segement;

            // Number of frames between detector runs. For 30 fps and DetectionFps 5 the detector
            // runs on every 6th frame. If DetectionFps exceeds the stream rate the result is 0 and
            // every frame is processed.
            if (DetectionFps >= 1)
                _fpsCount = _fps / DetectionFps;
            else
                _fpsCount = _fps;
            
            if (_counter >= _fpsCount)
            {
                _counter = 0;
                // The first call only seeds the background. Motion checks start from the next
                // processed frame.
                _tripwireDetector.ProcessFrame(data.Data, _width, _height, Line);
                _checkedFirst = true;

                if (HighlightMotion == HighlightMotion.NoHighlight)
                {
                    return data;
                }
                else
                {
                    // Between detector runs the last motion mask is reused on the new frames, so
                    // highlights and crossing events persist until the next run.
                    return PostProcessFrame(data, Line);
                }
            }
            else if (_counter < _fpsCount && _checkedFirst)
            {
                if (HighlightMotion == HighlightMotion.NoHighlight)
                {
                    return data;
                }
                else
                {
                    return PostProcessFrame(data, Line);
                }
            }
            else
            {
                return data;
            }
        }

        private VideoData PostProcessFrame(VideoData data, TripwireLine line)
        {
            try
            {
                byte[] resultData = _tripwireDetector.PostprocessInputImage(data.Data, data.Format.Width, data.Format.Height, line);
                return new VideoData(
                    new VideoFormat(data.Format.CodecType, data.Format.MaxFramerate, data.Format.Resolution,
                    data.Format.MaxBitrate, OzPixelFormat.RGB24), resultData, data.Timestamp);
            }
            catch (Exception)
            {
            }
            return data;
        }


        /// <summary>
        /// True when no crossing is open. It gates the entered event so that one enter is reported
        /// per crossing until a leave arrives.
        /// </summary>
        private bool previous_cross_terminated;
        private TripwireDetector _tripwireDetector;

        private void InitializeDetector()
        {
            try
            {
                // Crosser initial state
                previous_cross_terminated = true;

                _counter = 0;
                _tripwireDetector = new TripwireDetector();
                // Goes through the property setters, which forward to the detector created just
                // above.
                DetectionFps = 5;
                PixelIntensitySensitivy = 30;
                PixelAmountSensitivy = 0.3;

                _tripwireDetector.MotionColor = Color.Red;
                _tripwireDetector.BorderColor = Color.Red;
                HighlightMotion = Media.HighlightMotion.Highlight;

                IsRunning = false;

                // Only uncompressed RGB frames are accepted, which matches the 3-byte-per-pixel
                // layout the detector and BMP conversion expect.
                SetSupportedFormats(new VideoFormat[]
                {
                    new VideoFormat(VideoType.UncompressedRGB)
                });
            }
            catch (Exception exception)
            {
                // Rethrowing as a plain Exception keeps the message but drops the original type
                // and stack trace.
                throw new Exception(exception.Message);
            }
        }

        private void TripwireDetectorMotionDetection(object sender, TripwireMotionDetectedArgs e)
        {
            OnMotionDetection(e.Detection);
        }

        private void OnMotionDetection(bool detected)
        {
            TripwireMotionDetected?.Invoke(this, new TripwireMotionDetectedArgs(detected));
        }

        private void TripwireDetectorTripwireMotionEnterToLine(object sender, TripwireMotionCrossedArgs e)
        {
            // The detector raises the entered event on every frame where motion touches the line.
            // This filter passes only the first one until a leave arrives.
            if (previous_cross_terminated)
            {
                TripwireMotionEnteredToLine?.Invoke(this, e);
                previous_cross_terminated = false;
            }
            
        }

        private void TripwireDetectorTripwireMotionLeaveFromLine(object sender, TripwireMotionCrossedArgs e)
        {
            TripwireMotionLeaveFromLine?.Invoke(this, e);
            // Reopens the gate so that the next touch of the line is reported again.
            previous_cross_terminated = true;
        }
    }
}

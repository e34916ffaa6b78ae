using System;
using System.Drawing.Imaging;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is a video handler, that can be used for providing motion detection functionality.
    /// </summary>
    public class MotionDetector : VideoHandler
    {
        /// <summary>
        /// The detector state is shared by every frame, and this handler takes no lock around it.
        /// </summary>
        private MotionDetectorImpl _detector;
        private VideoData _myVideoData;

        private int _counter;

        private int _width;
        private int _height;
        private int _fps;
        private int _fpsCount;
        private bool _checkedFirst;

        private byte[] _myData;

        /// <summary>
        /// Represents the constructor for the MotionDetector class.
        /// </summary>
        public MotionDetector()
        {
            InitializeDetector();
        }

        /// <summary>
        /// This method eprocesses the received video stream.
        /// You must not call this method directly, it will be called automatically if there is a valid data available in the buffer. The method looks through the frames, and based on the FPS can determine to detect motion.
        /// </summary>
        /// <param name="sender">Object of the sender.</param>
        /// <param name="data">The sent VideoData.</param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            try
            {
                _counter++;
                _width = data.Format.Width;
                _height = data.Format.Height;
                _fps = (int)data.Format.MaxFramerate;

                // This sets how many frames pass between detections. With 30 fps and DetectionFPS
                // 5, every 6th frame is analysed. The division is integer, so 24 fps gives 4. A
                // DetectionFPS below 1 gives one detection every _fps frames.
                if (DetectionFPS >= 1)
                    _fpsCount = _fps / DetectionFPS;
                else
                    _fpsCount = _fps;

                if (IsRunning)
                {
                    // _counter counts frames since the last detection. If _fpsCount is 0, for
                    // example 3 fps with DetectionFPS 5, every frame is analysed.
                    if (_counter >= _fpsCount)
                    {
                        _detector.ProcessFrame(data.Data, _width, _height);
                        // Frames that arrive before the first detection are forwarded without
                        // highlighting.
                        _checkedFirst = true;

                        if (HighlightMotion != HighlightMotion.None)
                        {
                            PostProcessFrame(data);
                        }
                        else
                        {
                            SendData(data);
                        }
                        _counter = 0;
                    }
                    else if (_counter < _fpsCount && _checkedFirst)
                    {
                        if (HighlightMotion != HighlightMotion.None)
                        {
                            PostProcessFrame(data);
                        }
                        else
                        {
                            SendData(data);
                        }
                    }
                    else
                        SendData(data);
                }
                else
                    SendData(data);
            }
            catch (Exception)
            {
                // Any exception is turned into a DetectionError event, and that frame is not
                // forwarded.
                OnDetectionError();
            }
        }

        /// <summary>
        /// This method starts the motion detection. The stream will be processed until the detection stops.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// This method stops the motion detection. The stream will not be processed. From this point, it is equal to a simple pass through the stream to the next element.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// This method resets the detector, so the detection starts again with a new background frame.
        /// </summary>
        public void Restart()
        {
            _detector.Reset();
        }

        /// <summary>
        /// Represents the amount of frames that are processed after one detection has been completed.
        /// </summary>
        public int DetectionFPS { get; set; }

        /// <summary>
        /// Represents the accuracy of the motion detecion. The more sensitive the detecion is, the slighter light changes can set of the motion detection.
        /// </summary>
        public int PixelIntensitySensitivy
        {
            get
            {
                return _detector.PixelIntensitySensitivy;
            }
            set
            {
                _detector.PixelIntensitySensitivy = value;
            }
        }

        /// <summary>
        /// Represents the sensitivity of the threshold amount of altered pixels between frames.
        /// </summary>
        public double PixelAmountSensitivy
        {
            get
            {
                return _detector.PixelAmountSensitivy;
            }
            set
            {
                _detector.PixelAmountSensitivy = value;
            }
        }

        /// <summary>
        /// Represents that in what manner the changes are displayed on the video stream. It can be done via outlining the near changed pixels, only draw border around the changed parts of the image, or no change on the image.
        /// </summary>
        public HighlightMotion HighlightMotion
        {
            get
            {
                return _detector.HighlightMotion;
            }
            set
            {
                _detector.HighlightMotion = value;
            }
        }

        /// <summary>
        /// Represents if the library processes the video stream, or passes it to the next element. If it is false, it means that the library does not process the frames.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Represents what color is the mask with.
        /// </summary>
        public MotionColor MotionColor
        {
            get
            {
                return _detector.BorderColor;
            }
            set
            {
                _detector.BorderColor = value;
            }
        }

        /// <summary>
        /// This event is invked when the motion has been detected, or if the motion is not detected anymore.
        /// </summary>
        public event EventHandler<MotionDetectionEvent> MotionDetection;

        /// <summary>
        /// This event is invoked if there is any error with the detection.
        /// </summary>
        public event EventHandler DetectionError;

        private void InitializeDetector()
        {
            try
            {
                _counter = 0;
                _detector = new MotionDetectorImpl();

                // These are the defaults: 5 detections per second, an intensity step of 30, 0.3
                // percent of grid cells, a red border, and no highlighting.
                DetectionFPS = 5;

                PixelIntensitySensitivy = 30;
                PixelAmountSensitivy = 0.3;
                _detector.BorderColor = MotionColor.Red;
                HighlightMotion = HighlightMotion.None;

                IsRunning = false;

                SetSupportedFormats(new VideoFormat(VideoType.RAWBIT24));
                _detector.MotionDetected += new EventHandler<MotionDetectionEvent>(_detector_MotionDetection);
            }
            catch (Exception)
            {
                OnDetectionError();
            }
        }

        private void PostProcessFrame(VideoData data)
        {
            try
            {
                _myData = _detector.PostprocessInputImage(data.Data, _width, _height);

                // The output keeps the codec, rate, resolution and bitrate, but the pixel format
                // is set to 24-bit raw.
                _myVideoData =
                    new VideoData(
                        new VideoFormat(data.Format.CodecType, data.Format.MaxFramerate, data.Format.Resolution, data.Format.MaxBitrate, OzPixelFormat.RGB24),
                        _myData, 
                        data.Timestamp);
                
                SendData(_myVideoData);
            }
            catch (Exception)
            {
                OnDetectionError();
            }
        }

        private void _detector_MotionDetection(object sender, MotionDetectionEvent e)
        {
            OnMotionDetection(e.Detection);
        }

        private void OnMotionDetection(bool detected)
        {
            EventHandler<MotionDetectionEvent> outHandler = MotionDetection;
            if (outHandler != null)
            {
                outHandler(this, new MotionDetectionEvent(detected));
            }
        }

        private void OnDetectionError()
        {
            EventHandler outHandler = DetectionError;
            if (outHandler != null)
            {
                outHandler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// This class defines the exception that is thrown when the motion detection fails.
    /// </summary>
    class MotionDetectorException : Exception
    {
        internal MotionDetectorException()
        {
        }

        /// <summary>
        /// Only use this constructor if you want to describe the thrown exception.
        /// </summary>
        /// <param name="exception">Exception message.</param>
        internal MotionDetectorException(string exception) : base(exception)
        {
        }

        /// <summary>
        /// Only use this constructor if you want to pass the original exception to be able to examine the valus in the fields of the given exception.
        /// </summary>
        /// <param name="exception">Exception message.</param>
        /// <param name="innerException">Original exception that has been thrown, with all of its details.</param>
        internal MotionDetectorException(string exception, Exception innerException) : base(exception, innerException)
        {
        }
    }

    /// <summary>
    /// This class provides basic implementation to detect motion.
    /// </summary>
    class MotionDetectorImpl
    {
        byte[] _backgroundFrame;
        byte[] _currentFrame;
        byte[] _currentFrameDilatated;
        byte[] _returnArray;

        int _pixels;
        int _pixelAmount;
        bool _detected;

        int _width;
        int _height;

        #region internal properties

        internal bool MotionLevelCalculation { get; set; }
        internal double MotionLevel { get { return (double)_pixelsChanged / (double)(_width * _height); } }

        int _pixelsChanged = 0;
        #endregion

        internal MotionDetectorImpl()
        {
            InitDetector();
        }

        /// <summary>
        /// This method resets the detector. After reseting the detector the object starts from the beginning.
        /// </summary>
        internal void Reset()
        {
            _backgroundFrame = null;
            _currentFrame = null;
            _currentFrameDilatated = null;
            _detected = false;
        }

        /// <summary>
        /// This method processes the given frame.
        /// </summary>
        /// <param name="imageArray">Frame that to proccess.</param>
        /// <param name="width">Width of the video.</param>
        /// <param name="height">Height of the video.</param>
        internal void ProcessFrame(byte[] imageArray, int width, int height)
        {

            try
            {
                
                _width = width;
                _height = height;

                // The frame is reduced to a grid of 8x8 pixel blocks, rounding up. A 641x480 frame
                // gives 81x60 = 4860 cells.
                int w1 = (_width - 1) / 8 + 1;
                int h1 = (_height - 1) / 8 + 1;
                int len = w1 * h1;
                _pixels = w1 * h1;

                // PixelAmountSensitivy is a percentage of cells. At 0.3, 4800 cells give 14.4,
                // which is truncated to 14.
                _pixelAmount = Math.Max(1, (int)(_pixels * (PixelAmountSensitivy / 100)));

                // The first frame after construction or Reset only becomes the background. It
                // raises no event and is not compared.
                if (_backgroundFrame == null)
                {
                    // These buffers keep this size until Reset clears them.
                    _backgroundFrame = new byte[len];
                    _currentFrame = new byte[len];
                    _currentFrameDilatated = new byte[len];

                    unsafe
                    {
                        PreprocessInputImage(imageArray, _width, _height, _backgroundFrame);
                    }

                    return;
                }

                unsafe
                {
                    PreprocessInputImage(imageArray, _width, _height, _currentFrame);
                }
                Worker(w1, h1, len);

                if (HighlightMotion == HighlightMotion.DrawAround || HighlightMotion == HighlightMotion.Highlight)
                {
                    if (_pixelsChanged >= _pixelAmount)
                    {
                        unsafe
                        {
                            PostprocessInputImage(imageArray, _width, _height);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("ProcessFrame error: {0}", exception.Message));
                // Only the new message is thrown. The original exception is not attached as the
                // inner exception.
                throw new MotionDetectorException("ProcesFrameException");
            } 
        }

        /// <summary>
        /// This method processes the byte array of the image that is in. This function is similar to the one above, but when we get an image, we need to call this function twice. The first time the return value is null, because the first frame is an empty frame, but then the further frames will return a properly working return value.
        /// </summary>
        /// <param name="data">The pixel data of the frame.</param>
        /// <param name="width">Width of the video.</param>
        /// <param name="height">Height of the video.</param>
        /// <returns>The frame with the motion highlighted, or the original data if there is not enough motion.</returns>
        internal unsafe byte[]PostprocessInputImage(byte[] data, int width, int height)
        {
            // This stays null until a first frame has been processed, or after Reset.
            if (_currentFrameDilatated == null)
                return null;

            // Below the threshold, the input array itself is returned, not a copy.
            if (_pixelsChanged >= _pixelAmount)
            {

                int stride = (width * 3);
                // lastStride is always zero, so rows are treated as packed with no padding.
                int lastStride = stride - (width * 3);

                int w1 = (width - 1) / 8 + 1;
                int lastRow = w1 - 1;
                // w2 is the index of the last grid row and is used to detect the bottom image
                // edge.
                int w2 = (height - 1) / 8;

                int i, j, k;

                int row = 0;

                // A new output array is allocated on every highlighted frame.
                _returnArray = new byte[data.Length];

                try
                {
                    fixed (byte* returnArray = _returnArray)
                    {
                        byte* pointer = returnArray;
                        for (int y = 0; y < height; y++)
                        {
                            i = y / 8;
                            for (int x = 0; x < width; x++)
                            {
                                j = x / 8;
                                k = i * w1 + j;

                                // In a changed cell, pixels on a cell edge that faces an unchanged
                                // cell or the image border are colored. With Highlight, the whole
                                // cell is colored.
                                if (_currentFrameDilatated[k] == 255)
                                {
                                    // draw the boundary
                                    if ((x % 8 == 0) && ((j == 0) || (_currentFrameDilatated[k - 1] == 0)))
                                    {
                                        ColorPicker(pointer, data, x, row, stride, true);
                                    }
                                    else if ((x % 8 == 7) && ((j == lastRow) || (_currentFrameDilatated[k + 1] == 0)))
                                    {
                                        ColorPicker(pointer, data, x, row, stride, true);
                                    }
                                    else if ((y % 8 == 0) && ((i == 0) || (_currentFrameDilatated[k - w1] == 0)))
                                    {
                                        ColorPicker(pointer, data, x, row, stride, true);
                                    }
                                    else if ((y % 8 == 7) && ((i == w2) || (_currentFrameDilatated[k + w1] == 0)))
                                    {
                                        ColorPicker(pointer, data, x, row, stride, true);
                                    }
                                    else if (HighlightMotion == HighlightMotion.Highlight)
                                    {
                                        ColorPicker(pointer, data, x, row, stride, true);
                                    }
                                    else
                                    {
                                        ColorPicker(pointer, data, x, row, stride, false);
                                    }
                                }
                                else
                                {
                                    // copy the original pixel
                                    ColorPicker(pointer, data, x, row, stride, false);
                                }
                                pointer += 3;
                            }
                            row++;
                            pointer += lastStride;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log(string.Format("Postprocess error: {0}", exception.Message));
                    throw new MotionDetectorException("PostProcessFrameException");
                }
                return _returnArray;
            }
            return data;

        }

        /// <summary>
        /// Gets or sets the PixelIntensitySensitivity for the detection.
        /// </summary>
        /// <value>
        /// The pixel intensity sensitivity.
        /// </value>
        internal int PixelIntensitySensitivy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PixelAmount for the detection.
        /// </summary>
        /// <value>
        /// The pixel amount.
        /// </value>
        internal double PixelAmountSensitivy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size of the MovingObject for the detection.
        /// </summary>
        /// <value>
        /// The size of the moving object.
        /// </value>
        internal int MovingObjectSize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the highlight motion option.
        /// </summary>
        /// <value>
        /// The highlight motion.
        /// </value>
        internal HighlightMotion HighlightMotion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>
        /// The color of the border.
        /// </value>
        internal MotionColor BorderColor
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when [motion detected] event.
        /// </summary>
        internal event EventHandler<MotionDetectionEvent> MotionDetected;

        private void InitDetector()
        {
            _detected = false;
        }

        /// <summary>
        /// This method compares the current frame with the background frame and marks the changed areas.
        /// </summary>
        /// <param name="fW">Width of the grid.</param>
        /// <param name="fH">Height of the grid.</param>
        /// <param name="len">The length.</param>
        private void Worker(int fW, int fH, int len)
        {
            try
            {
                // if at least one variable was found empty, return without progressing
                if (_backgroundFrame == null || _currentFrame == null || _currentFrameDilatated == null)
                    return;

                // difference value in the point
                int diff;

                // 1 - update background frame and find difference between frames
                for (int i = 0; i < len; i++)
                {
                    // update background
                    diff = _currentFrame[i] - _backgroundFrame[i];
                    // The background moves toward the current frame by at most 1 per detection.
                    // Slow light changes are absorbed this way, and a still object merges into the
                    // background after at most 255 detections.
                    if (diff > 0)
                        _backgroundFrame[i]++;
                    else if (diff < 0)
                        _backgroundFrame[i]--;
                }

                // grid size - 8
                // 2 - threshold the difference between frames
                _pixelsChanged = 0;
                for (int i = 0; i < len; i++)
                {
                    diff = _currentFrame[i] - _backgroundFrame[i];
                    if (diff < 0)
                        diff = -diff;

                    // From here on, _currentFrame is overwritten with a binary grid of 0 or 255
                    // per cell.
                    if (diff >= PixelIntensitySensitivy)
                    {
                        _pixelsChanged++;
                        _currentFrame[i] = 255;
                    }
                    else
                    {
                        _currentFrame[i] = 0;
                    }
                }

                // fire motion detected event
                if (_pixelsChanged >= _pixelAmount)
                {
                    // The event fires only when the state changes, not on every frame with motion.
                    if (!_detected)
                    {
                        _detected = true;
                        OnMotionDetected(true);
                    }
                }
                else
                {
                    if (_detected)
                    {
                        _detected = false;
                        OnMotionDetected(false);
                    }
                }
                // dilatation
                for (int y = 0; y < fH; y++)
                {
                    // Dilation: a cell is set if it or any of its eight neighbours changed. This
                    // widens each region by one cell.
                    for (int x = 0; x < fW; x++)
                    {
                        int index = y * fW + x;

                        int val = _currentFrame[index];

                        if (x > 0)
                        {
                            val += _currentFrame[index - 1];
                            if (y > 0)
                                val += _currentFrame[index - fW - 1];
                            if (y < fH - 1)
                                val += _currentFrame[index + fW - 1];
                        }
                        if (x < fW - 1)
                        {
                            val += _currentFrame[index + 1];
                            if (y > 0)
                                val += _currentFrame[index - fW + 1];
                            if (y < fH - 1)
                                val += _currentFrame[index + fW + 1];
                        }
                        if (y > 0)
                            val += _currentFrame[index - fW];
                        if (y < fH - 1)
                            val += _currentFrame[index + fW];
                        _currentFrameDilatated[index] = (val == 0) ? (byte)0 : (byte)255;
                    }
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("Worker error: {0}", exception.Message));
                throw new MotionDetectorException("WorkerException");
            }
        }

        /// <summary>
        /// This method turns the data to grayscale and averages it over 8x8 blocks.
        /// </summary>
        private unsafe void PreprocessInputImage(byte[] data, int width, int height, byte[] buf)
        {
            // This value is always zero, so rows are read as packed 3-byte pixels.
            int lastStride = width * 3 - width * 3;
            int w1 = (width - 1) / 8 + 1;
            // w0 is the pixel count of the last, possibly partial, column block. A width of 641
            // gives 1 and a width of 640 gives 8.
            int w0 = (width - 1) % 8 + 1;

            int[] v = new int[w1];

            int i, j, len, div;
            int position = 0;

            try
            {
                fixed (byte* dataPtr = data)
                {
                    byte* currentData = dataPtr;

                    int k = 0;
                    while (k < height)
                    {
                        System.Array.Clear(v, 0, w1);

                        for (i = 0; (i < 8) && (k < height); i++, k++)
                        {
                            for (int l = 0; l < width; l++)
                            {
                                // Byte 2 is red and byte 0 is blue. The weights form the luma sum,
                                // e.g. pure white gives about 255.
                                v[l / 8] += (int)(0.2125f * currentData[2] + 0.7154f * currentData[1] + 0.0721f * currentData[0]);
                                currentData += 3;
                            }

                            currentData += lastStride;
                        }

                        // The divisors are the number of rows used times 8, or times w0 for the
                        // last column. A final band of 4 rows divides by 32.
                        len = i * 8;
                        div = i * w0;

                        for (j = 0; j < w1 - 1; j++)
                        {
                            buf[position] = (byte)(v[j] / len);
                            position++;
                        }
                        // After the loop, j equals w1 - 1, which is the last column block.
                        buf[position++] = (byte)(v[j] / div);
                    }
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("Preprocess error: {0}", exception.Message));
                throw new MotionDetectorException("PreProcessException");
            }
        }

        /// <summary>
        /// Selects the right color when the pixels are already picked.
        /// </summary>
        /// <param name="returnArray">The returned array.</param>
        /// <param name="sourceArray">The pixel array.</param>
        /// <param name="x">The x.</param>
        /// <param name="row">The row.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="highlight">if set to <c>true</c> [highlight].</param>
        private unsafe void ColorPicker(byte* returnArray, byte[] sourceArray, int x, int row, int stride, bool highlight)
        {
            try
            {
                if (highlight)
                {
                    switch (BorderColor)
                    {
                        case MotionColor.Red:
                            // Highlighting sets one channel to 255 and keeps the other two from
                            // the source pixel.
                            returnArray[2] = 255;
                            returnArray[1] = sourceArray[x * 3 + 1 + row * stride];
                            returnArray[0] = sourceArray[x * 3 + row * stride];
                            break;
                        case MotionColor.Green:
                            returnArray[2] = sourceArray[x * 3 + 2 + row * stride];
                            returnArray[1] = 255;
                            returnArray[0] = sourceArray[x * 3 + row * stride];
                            break;
                        case MotionColor.Blue:
                            returnArray[2] = sourceArray[x * 3 + 2 + row * stride];
                            returnArray[1] = sourceArray[x * 3 + 1 + row * stride];
                            returnArray[0] = 255;
                            break;
                    }
                }
                else
                {
                    returnArray[2] = sourceArray[x * 3 + 2 + row * stride];
                    returnArray[1] = sourceArray[x * 3 + 1 + row * stride];
                    returnArray[0] = sourceArray[x * 3 + row * stride];
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("ColorPicker error: {0}", exception.Message));
                throw new MotionDetectorException("ColorPickerException");
            }
        }

        private void OnMotionDetected(bool detected)
        {
            EventHandler<MotionDetectionEvent> outHandler = MotionDetected;
            if (outHandler != null)
            {
                outHandler(this, new MotionDetectionEvent(detected));
            }
        }

        /// <summary>
        /// This method discards its input, so the messages passed to it go nowhere.
        /// </summary>
        private void Log(string toLog)
        {
        }
    }
}

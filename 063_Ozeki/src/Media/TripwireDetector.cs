using AForge;
using AForge.Math.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Motion detector working on a grid of 8x8 pixel blocks. It keeps a slowly adapting background
    /// of block brightness and marks blocks that differ from it by at least
    /// PixelIntensitySensitivy.
    /// </summary>
    internal class TripwireDetector
    {
        /// <summary>
        /// Block grids of (ceil(width/8) x ceil(height/8)) cells. Each byte is a mean grey level or
        /// a 0/255 mask value.
        /// </summary>
        private byte[] _backgroundFrame, _currentFrame, _currentFrameDilatated;
        private List<AForge.Point> _detectedPoints;
        private int _pixelAmount;

        private bool _detected;

        private int _width, _height;

        /// <summary>
        /// Gets or sets the color of the detected motion
        /// </summary>
        public Color MotionColor { get; set; }


        /// <summary>
        /// Gets or sets the sensitivity number for the detection, which measures the intensity of
        /// a pixels change. For lower sensitivity values
        /// the components will be able to detect smaller motions, but this can cause false detections
        /// </summary>
        internal int PixelIntensitySensitivy { get; set; }

        /// <summary>
        /// Gets or sets the amount of detectable pixel motions. For lower values the components will be able to detect 
        /// smaller motions, but this can cause false detections.
        /// </summary>
        internal double PixelAmountSensitivy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the motions are highlighted in the video.
        /// </summary>
        internal HighlightMotion HighlightMotion { get; set; }

        /// <summary>
        /// Gets or sets the color of the border when HighlightMotion is set to aborder
        /// </summary>
        internal Color BorderColor { get; set; }
        
        internal bool MotionLevelCalculation { get; set; }
        internal double MotionLevel
        {
            get
            {
                // Fraction of changed blocks, but divided by the pixel count rather than the block
                // count. With no frame processed yet the width and height are 0, so the division
                // gives NaN.
                return (double)_pixelsChanged / ((double)_width * (double)_height);
            }
        }

        private int _pixelsChanged;
        internal event EventHandler<TripwireMotionDetectedArgs> TripwireMotionDetected;

        private void OnMotionDetected(bool detected)
        {
            TripwireMotionDetected?.Invoke(this, new TripwireMotionDetectedArgs(detected));
        }
        /// <summary>
        /// Initialised with empty delegates, so the events never hold null.
        /// </summary>
        public event EventHandler<TripwireMotionCrossedArgs> TripwireMotionEnterToLine = delegate { };
        public event EventHandler<TripwireMotionCrossedArgs> TripwireMotionLeaveFromLine = delegate { };

        internal TripwireDetector()
        {
            InitDetector();
            _detectedPoints = new List<AForge.Point>();
        }

        internal void Reset()
        {
            _backgroundFrame = null;
            _currentFrame = null;
            _currentFrameDilatated = null;
            _detected = false;
            _detectedPoints = new List<AForge.Point>();
        }

        internal void ProcessFrame(byte[] imageArray, int width, int height, TripwireLine line)
        {
            try
            {

                _detectedPoints = new List<AForge.Point>();

                _width = width;
                _height = height;

                // Block grid size rounded up. For 640x480 this gives 80x60 = 4800 blocks, and for
                // 100 pixels it gives 13 blocks.
                int fW = (_width - 1) / 8 + 1;
                int fH = (_height - 1) / 8 + 1;
                int len = fW * fH;
                int area = fW * fH;

                // PixelAmountSensitivy is a percentage of the block count. 0.3 over 4800 blocks
                // gives 14 blocks needed to count as motion.
                _pixelAmount = Math.Max(1, (int)(area * (PixelAmountSensitivy / 100)));

                // The buffers are sized only on the first frame, so a later change in resolution
                // keeps the old size until Reset.
                if (_backgroundFrame == null)
                {
                    _backgroundFrame = new byte[len];
                    _currentFrame = new byte[len];
                    _currentFrameDilatated = new byte[len];

                    PreprocessInputImage(imageArray, _width, _height, _backgroundFrame);

                    return;
                }

                PreprocessInputImage(imageArray, _width, _height, _currentFrame);

                Worker(fW, fH, len); // the main process

                if (_pixelsChanged >= _pixelAmount)
                {
                    // The image this returns is discarded. The call is made for its crossing
                    // events and the collected points.
                    PostprocessInputImage(imageArray, _width, _height, line); // matrix to image
                }

            }
            catch (Exception)
            { }
        }

        internal unsafe byte[] PostprocessInputImage(byte[] data, int width, int height, TripwireLine tripwireLine)
        {
            if (_currentFrameDilatated == null)
            {
                return data;
            }

            // Below the threshold the frame is returned unchanged and no enter or leave event
            // fires, so a leave is raised only on a frame that still has motion away from the
            // line.
            if (_pixelsChanged < _pixelAmount)
            {
                return data;
            }

            byte[] returnData = new byte[data.Length];

            int stride = width * 3;
            // Always 0, because rows are assumed unpadded.
            int k = stride - width * 3;
            // Despite its name this is the block grid width, and tWf is the last block column
            // index.
            int tHf = (width - 1) / 8 + 1;
            int tWf = tHf - 1;
            // Index of the last block row, used for the bottom-edge test.
            int hf = (height - 1) / 8;
            int y2 = 0;

            try
            {
                fixed (byte* r = returnData)
                {
                    byte* pR = r;
                    for (int i = 0; i < height; i++)
                    {
                        int y3 = i / 8;
                        for (int j = 0; j < width; j++)
                        {
                            int x2 = j / 8;
                            int s1 = y3 * tHf + x2;
                            if (_currentFrameDilatated == null)
                            {
                                return data;
                            }
                            if (_currentFrameDilatated[s1] == 255)
                            {
                                // A pixel is on the block outline when it lies on the block's edge
                                // and the neighbouring block in that direction is outside the grid
                                // or unmarked. Outline pixels are always tinted.
                                if ((j % 8 == 0 && (x2 == 0 || _currentFrameDilatated[s1 - 1] == 0)) ||  // left
                                    (j % 8 == 7 && (x2 == tWf || _currentFrameDilatated[s1 + 1] == 0)) || // right

                                    (i % 8 == 0 && (y3 == 0 || _currentFrameDilatated[s1 - tHf] == 0)) ||  // top
                                    ((i % 8 == 7) && (y3 == hf || _currentFrameDilatated[s1 + tHf] == 0)))    // bottom
                                {
                                    ColorPicker(pR, data, j, y2, stride, true);
                                    _detectedPoints.Add(new AForge.Point(j, y2));
                                }
                                else if (HighlightMotion == HighlightMotion.Highlight)
                                {
                                    ColorPicker(pR, data, j, y2, stride, true);
                                    _detectedPoints.Add(new AForge.Point(j, y2));
                                }
                                else
                                {
                                    ColorPicker(pR, data, j, y2, stride, false);
                                }
                            }
                            else
                            {
                                ColorPicker(pR, data, j, y2, stride, false);
                            }
                            pR += 3;
                        }
                        y2 = y2 + 1;
                        pR = pR + k;
                    }
                }
                
                if (_detectedPoints.Count > 0)
                {
                    // A point counts as on the line when its truncated distance to the segment is
                    // at most half the line width. Width 0 or 1 needs distance 0, and width 6
                    // allows 3.
                    int half = tripwireLine.LineWidth / 2;
                    bool intersection = _detectedPoints.Select(point => (int)tripwireLine.Line.DistanceToPoint(point)).Any(distance => distance <= half);
                    if (intersection)
                    {
                        List<AForge.Point> detectedPointsOnLine = _detectedPoints.Where(
                            item => (int)tripwireLine.Line.DistanceToPoint(item) <= half).ToList();

                        TripwireMotionEnterToLine?.Invoke(this, new TripwireMotionCrossedArgs(detectedPointsOnLine)); // detect motion intersection
                        _isCrossed = true;
                    }
                    else if (_isCrossed)
                    {
                        TripwireMotionLeaveFromLine?.Invoke(this, new TripwireMotionCrossedArgs()); // detect motion intersection's end
                        _isCrossed = false;
                    }
                }
            }
            catch (Exception)
            {
                return data;
            }
            return returnData;
        }

        private bool _isCrossed = false;

        private void InitDetector()
        {
            _detected = false;
        }

        private void Worker(int fW, int fH, int len)
        {
            try
            {
                if (_backgroundFrame == null || _currentFrame == null || _currentFrameDilatated == null)
                {
                    return;
                }

                for (int i = 0; i < len; i++)
                {
                    // The background moves one grey level per processed frame toward the current
                    // frame. A still object therefore fades into the background after up to 255
                    // runs.
                    int backChanged = _currentFrame[i] - _backgroundFrame[i]; // updating backgroundframe
                    if (backChanged > 0)
                    {
                        _backgroundFrame[i]++;
                    }
                    else if (backChanged < 0)
                    {
                        _backgroundFrame[i]--;
                    }
                }

                // Counted after the background update, so a change of exactly one level is already
                // cancelled for that block.
                _pixelsChanged = 0; // counter for pixel changes

                for (int i = 0; i < len; i++) // get differences
                {
                    int change = _currentFrame[i] - _backgroundFrame[i];
                    if (change < 0) { change = -change; }

                    if (change >= PixelIntensitySensitivy) // makeing first matrix
                    {
                        _pixelsChanged++;
                        // The current frame is overwritten with the 0/255 mask. The next
                        // preprocessing pass refills it with grey levels.
                        _currentFrame[i] = 255;
                    }
                    else
                    {
                        _currentFrame[i] = 0;
                    }
                }

                // Motion events fire only on transitions, not on every frame.
                if (_pixelsChanged >= _pixelAmount)
                {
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

                // 3x3 dilation: a block is marked if it or any of its eight neighbours changed,
                // which joins nearby changed blocks into solid regions.
                for (int y = 0; y < fH; y++) // recalculate the matrix
                {
                    for (int x = 0; x < fW; x++)
                    {
                        int pixel = y * fW + x;
                        int inner = _currentFrame[pixel];

                        if (x > 0)
                        {
                            inner += _currentFrame[pixel - 1];
                            if (y > 0)
                            {
                                inner += _currentFrame[pixel - fW - 1];
                            }
                            if (y < fH - 1)
                            {
                                inner += _currentFrame[pixel + fW - 1];
                            }
                        }
                        if (x < fW - 1)
                        {
                            inner += _currentFrame[pixel + 1];
                            if (y > 0)
                            {
                                inner += _currentFrame[pixel - fW + 1];
                            }
                            if (y < fH - 1)
                            {
                                inner += _currentFrame[pixel + fW + 1];
                            }
                        }
                        if (y > 0)
                        {
                            inner += _currentFrame[pixel - fW];
                        }
                        if (y < fH - 1)
                        {
                            inner += _currentFrame[pixel + fW];
                        }

                        _currentFrameDilatated[pixel] = inner != 0 ? (byte)255 : (byte)0; // new matrix
                    }
                }
            }
            catch (Exception)
            { }
        }

        private static unsafe void PreprocessInputImage(byte[] data, int width, int height, byte[] buf)
        {
            // Always 0, meaning unpadded rows. This must match the stride used in
            // PostprocessInputImage.
            int k = width * 3 - width * 3;
            int w = (width - 1) / 8 + 1;
            // Width of the last block column, 1 to 8. For 100 pixels it is 4, because 100 = 12*8 +
            // 4.
            int partW = (width - 1) % 8 + 1;

            int[] sums = new int[w]; // summazza az összeget a sorban

            int bufPos = 0;

            try
            {
                fixed (byte* p = data)
                {
                    byte* ptr = p;
                    int i = 0;
                    while (i < height) // grey matrix creation
                    {
                        Array.Clear(sums, 0, w);

                        int j = 0;
                        while (j < 8 && i < height)
                        {
                            int jj = 0;
                            while (jj < width)
                            {
                                // Rec. 709 luma weights applied to BGR bytes, giving 0-255 grey
                                // per pixel.
                                sums[jj / 8] += (int)(0.2125f * ptr[2] + 0.7154f * ptr[1] + 0.0721f * ptr[0]);

                                jj = jj + 1;
                                ptr += 3;
                            }
                            ptr += k;
                            j = j + 1;
                            i = i + 1;
                        }

                        // The last band may have fewer than 8 rows, so the divisors use the actual
                        // row count j.
                        int partH = j * 8;
                        int totp = j * partW;

                        int jjj = 0;
                        while (jjj < w - 1)
                        {
                            buf[bufPos] = (byte)(sums[jjj] / partH);
                            jjj = jjj + 1;
                            bufPos++;
                        }

                        // The last column is divided by its real pixel count, so a narrow edge
                        // block is not darkened.
                        buf[bufPos++] = (byte)(sums[jjj] / totp);
                    }
                }
            }
            catch (Exception)
            { }
        }

        private static Color ColorMixer(Color from, Color to, float percent)
        {
            float p = 1f - percent;
            return Color.FromArgb((int)((float)from.A * p + (float)to.A * percent), (int)((float)from.R * p + (float)to.R * percent),
                (int)((float)from.G * p + (float)to.G * percent), (int)((float)from.B * p + (float)to.B * percent));
        }

        private unsafe void ColorPicker(byte* returnArray, byte[] sourceArray, int x, int row, int stride, bool highlight)
        {
            try
            {
                byte red = sourceArray[x * 3 + 2 + row * stride];
                byte green = sourceArray[x * 3 + 1 + row * stride];
                byte blue = sourceArray[x * 3 + row * stride];

                if (highlight)
                {
                    Color baseColor = Color.FromArgb(red, green, blue);
                    // An equal blend of the motion colour and the source pixel. Red over black
                    // gives (127,0,0).
                    Color mixed = ColorMixer(MotionColor, baseColor, 0.5f);

                    returnArray[2] = mixed.R;
                    returnArray[1] = mixed.G;
                    *returnArray = mixed.B;
                }
                else
                {
                    returnArray[2] = red;
                    returnArray[1] = green;
                    *returnArray = blue;
                }
            }
            catch (Exception)
            { }
        }
    }

    /// <summary>
    /// Represents a line used by the Tripwire component.
    /// </summary>
    public class TripwireLine
    {
        /// <summary>
        /// Gets or sets the line in the image
        /// </summary>
        public LineSegment Line { get; set; }
        /// <summary>
        /// Gets or sets the width of the line
        /// </summary>
        public int LineWidth { get; set; }
    }

    /// <summary>
    /// Represents arguments sent with the TripwireMotionEnteredToLine event. Sends the detected points on the a line.
    /// </summary>
    public class TripwireMotionCrossedArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the TripwireMotionCrossedArgs class
        /// </summary>
        public TripwireMotionCrossedArgs()
        { }
        /// <summary>
        /// Creates a new instance of the TripwireMotionCrossedArgs class.
        /// </summary>
        public TripwireMotionCrossedArgs(List<AForge.Point> points)
        {
            Points = points;
        }
        /// <summary>
        /// Gets the Points on a line.
        /// </summary>
        public List<AForge.Point> Points { get; private set; }
    }

    /// <summary>
    ///  Represents data about a motion detection
    /// </summary>
    public class TripwireMotionDetectedArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the TripwireMotionDetectedArgs class
        /// </summary>
        /// <param name="detection">True if motion was detected</param>
        public TripwireMotionDetectedArgs(bool detection)
        {
            Detection = detection;
        }
        /// <summary>
        /// True if motion was detected, otherwise false
        /// </summary>
        public bool Detection { get; private set; }
    }

    /// <summary>
    /// Represents arguments sent with the LinePositionChanged event. Sends data about the two points of the line.
    /// </summary>
    public class TripwirePositionChangeArgs : EventArgs
    {
        /// <summary>
        /// Gets the position of the first point of the line
        /// </summary>
        public System.Drawing.Point P1 { get; private set; }

        /// <summary>
        /// Gets the position of the second point of the line
        /// </summary>
        public System.Drawing.Point P2 { get; private set; }

        /// <summary>
        /// Creates a new instance of TripwirePositionChangeArgs
        /// </summary>
        /// <param name="p1">position of the first point</param>
        /// <param name="p2">position of the second point</param>
        public TripwirePositionChangeArgs(System.Drawing.Point p1, System.Drawing.Point p2)
        {
            P1 = p1;
            P2 = p2;
        }
    }
}

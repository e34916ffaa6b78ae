/*
 * Measures the distance to a single coloured marker in each video frame. OnDataReceived copies the
 * frame into a bitmap. Once the shared CalibrationData reports the system as calibrated,
 * MeasureDistance isolates the marker by colour, finds it as one blob, and divides the calibration
 * constant by the marker's vertical offset from the middle row. DoCalibration derives that
 * constant from a known range and the last detected point, so the caller and this handler work on
 * the same CalibrationData instance. Each calibrated frame raises OnRangeChanged, and the frame
 * bytes are forwarded in every case.
 */
using System;
using System.Drawing;

using AForge;
using AForge.Imaging;
using AForge.Imaging.Filters;

using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Measurement of the distance.
    /// </summary>
    public class DistanceMeasurementHandler : VideoHandler
    {
        private ColorData _colorData;
        private CalibrationData _calibrationData;
        /// <summary>
        /// Copy of the latest frame, owned by this handler. OnDataReceived replaces it and disposes
        /// the old copy, and DoCalibration and MeasureDistance read it.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Blobs found by the latest MeasureDistance run that reached the counting step.
        /// DrawRectangleOnBlob draws around the first of them.
        /// </summary>
        private Blob[] blobInfo;
        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public double Range { get; private set; }
        /// <summary>
        /// Occurs when [on range changed].
        /// </summary>
        public event EventHandler<RangeChangedEventHandler> OnRangeChanged;

        private Snapshot snapshot;
        private ImageToByteArray _imageToByteArray;
        /// <summary>
        /// Initializes a new instance of the <see cref="DistanceMeasurementHandler"/> class.
        /// </summary>
        /// <param name="colorData">The color data.</param>
        /// <param name="calibrationData">The calibration data.</param>
        public DistanceMeasurementHandler(ColorData colorData, CalibrationData calibrationData)
        {
            _colorData = colorData;
            _calibrationData = calibrationData;
        }

        /// <summary>
        /// Handles the <see cref="E:DataReceived" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="data">The <see cref="Ozeki.Media.VideoData"/> instance containing the event data.</param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            snapshot = new Snapshot(data);
            using (var image = (Image)snapshot.ToImage())
            {
                // The copy is needed because image is disposed when the using block ends, while
                // bitmap is read later. The previous copy is disposed only after the new one
                // exists.
                var previousBitmap = bitmap;
                bitmap = new Bitmap(image);
                if (previousBitmap != null)
                {
                    previousBitmap.Dispose();
                }
                byte[] bbb = ImageToByteArray.Convert24(image);
                // Without calibration, no measurement is made and OnRangeChanged is not raised;
                // the frame is only forwarded.
                if (!_calibrationData.IsCalibrated)
                {
                    this.SendData(new VideoData(data.Format, bbb, data.Timestamp));
                    return;
                }
                MeasureDistance();
                DrawRectangleOnBlob(image);
                RangeChanged();

                this.SendData(new VideoData(data.Format, bbb, data.Timestamp));

            }

        }

        /// <summary>
        /// Does the calibration.
        /// </summary>
        /// <param name="range">The range.</param>
        public void DoCalibration(string range)
        {
            if (range == null || bitmap == null)
            {
                return;
            }

            var y = _calibrationData.DetectedPoint.Y;
            _calibrationData.Constant = Convert.ToDouble(range) * Math.Abs((float)(bitmap.Height / 2) - y);
        }

        /// <summary>
        /// Measures the distance.
        /// </summary>
        public void MeasureDistance()
        {
            Bitmap tmp = null;
            try
            {
                tmp = new ColorFiltering()
                {
                    Red = new IntRange(_colorData.RedMin, _colorData.RedMax),
                    Green = new IntRange(_colorData.GreenMin, _colorData.GreenMax),
                    Blue = new IntRange(_colorData.BlueMin, _colorData.BlueMax),
                }.Apply(bitmap);

                using (Bitmap colorFiltered = tmp)
                {
                    tmp = new GrayscaleBT709().Apply(colorFiltered);
                }
                // The grayscale frame becomes black and white here, so erosion, dilation and blob
                // counting work on a binary image.
                new Threshold(_colorData.Threshold).ApplyInPlace(tmp);

                if (_colorData.Erosion)
                {
                    new Erosion3x3().ApplyInPlace(tmp);
                }
                if (_colorData.Dilation)
                {
                    new Dilatation3x3().ApplyInPlace(tmp);
                }

                // ObjectsOrder.Area sorts blobs biggest first, so blobInfo[0] is the largest blob.
                BlobCounter blobCounter = new BlobCounter
                {
                    ObjectsOrder = ObjectsOrder.Area,
                    MinHeight = 15,
                    MaxWidth = 15
                };
                blobCounter.ProcessImage(tmp);
                tmp.Dispose();
                blobInfo = blobCounter.GetObjectsInformation();

                // Range and DetectedPoint are updated only when exactly one blob is found.
                // Otherwise, or when the catch swallows an exception, they keep their previous
                // values.
                if (blobInfo.Length == 0 || blobInfo.Length > 1)
                {
                    return;
                }

                IntPoint point = blobInfo[0].CenterOfGravity;
                _calibrationData.DetectedPoint = new Point(point.X, point.Y);
                double d = Math.Abs((float)(bitmap.Height / 2) - point.Y);

                // Example: with Constant 250 and a blob at Y 190 in a 480-row frame, d = 50 and
                // Range = 5.
                Range = _calibrationData.Constant / d;
            }
            catch (Exception)
            {

            }
            finally
            {
                if (tmp != null)
                {
                    tmp.Dispose();
                }
            }

        }
        private void RangeChanged()
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a null reference.
            var ev = OnRangeChanged;

            if (ev != null)
            {
                ev(this, new RangeChangedEventHandler(Range));
            }
        }

        private void DrawRectangleOnBlob(Image image)
        {
            if (blobInfo == null || blobInfo.Length == 0)
            {
                return;
            }
            // The rectangle grows by 10 pixels on each side, so (50, 60, 30, 40) becomes (40, 50,
            // 50, 60).
            var rect = blobInfo[0].Rectangle;
            rect.Y -= 10;
            rect.X -= 10;
            rect.Width += 20;
            rect.Height += 20;
            using (var gg = Graphics.FromImage(image))
            using (var pen = new Pen(Color.Green))
            {
                gg.DrawRectangle(pen, rect);
            }
        }
    }
}

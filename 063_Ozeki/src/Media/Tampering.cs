using System;
using System.Drawing;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>Contains a reference image which it used for comparison.</summary>
    public class ReferenceArgs : EventArgs
    {
        /// <summary>Reference image</summary>
        public Image ReferenceImage { get; private set; }
        /// <summary>Creates a ReferenceArgs to be used as an EventArgs.</summary>
        /// <param name="referenceImage">Reference image</param>
        public ReferenceArgs(Image referenceImage)
        {
            ReferenceImage = referenceImage;
        }
    }

    /// <summary>Contains the current tamper value.</summary>
    public class TamperValueArgs : EventArgs
    {
        /// <summary>Current tamper value</summary>
        public double Value { get; private set; }
        /// <summary>Creates a TamperValueArgs to be used as an EventArgs.</summary>
        /// <param name="value">Current tamper value</param>
        public TamperValueArgs(double value)
        {
            Value = value;
        }
    }

    /// <summary>Contains a tampered image, which is different from the previously saved reference image an d the covered image.</summary>
    public class DetectedArgs : EventArgs
    {
        /// <summary>Reference image.</summary>
        public Image ReferenceImage { get; private set; }
        /// <summary>Covered image.</summary>
        public Image CoveredImage { get; private set; }
        /// <summary>Creates a DetectedArgs to be used as an EventArgs.</summary>
        /// <param name="referenceImage">Reference image.</param>
        /// <param name="coveredImage">Covered image.</param>
        public DetectedArgs(Image referenceImage, Image coveredImage)
        {
            ReferenceImage = referenceImage;
            CoveredImage = coveredImage;
        }
    }

    /// <summary>Extends a VideoHandler with the capability to tamper detect</summary>
    public class Tampering : VideoHandler
    {
        
        #region EventHandlers

        /// <summary>Raised when a reference image was taken.</summary>
        public event EventHandler<ReferenceArgs> ReferenceImageTaken;
        /// <summary>Raised when a tamper was detected.</summary>
        public event EventHandler<DetectedArgs> Detected;
        /// <summary>Raised when the tamper value is calculated.</summary>
        public event EventHandler<TamperValueArgs> CurrentTamperValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether tamper detection is active or not.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Kept in the range (0, 100].
        /// </summary>
        private double percent;

        /// <summary>
        /// Gets or sets the tamper detection limit. Should be between 0 and 100. Default value is 80.
        /// </summary>
        public double Percent
        {
            get { return percent; }
            set
            {
                // Values outside the range are ignored and the previous limit stays: 0 and 150 are
                // rejected, 100 is accepted.
                if (value > 0 && value <= 100)
                {
                    percent = value;
                }
            }
        }
 

        #endregion

        #region Public methods

        /// <summary>
        /// Starts tampering.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// Stops tampering.
        /// </summary>
        public void Stop()
        {

            IsRunning = false;
        }
        

        /// <inheritdoc />
        public Tampering()
        {
            Percent = 80;
            bitmapConverter = new BitmapConverter();
        }

        /// <summary>
        /// Clears the reference image and stops the tamper handler.
        /// </summary>
        public void Clear()
        {
            // With no reference frame, detection is skipped until MakeReferenceImage runs again.
            _tempData = null;
            _isReference = false;
        }

        /// <summary>
        /// Processes the data received from the receiver streams
        /// and sends the processed stream to the sender streams.<br />
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="data">The used data container for communication.</param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            // The first frame after MakeReferenceImage becomes the reference. The frame object
            // itself is kept, not copied. The event image is built as 24bpp whatever the frame's
            // pixel format.
            if (_isReference)
            {
                // process reference image
                _tempData = data;
                _isReference = false;

                bitmapConverter.Init(data.Format.Width, data.Format.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                _referenceImage = bitmapConverter.ByteArrayToObject(data.Data);
                if (ReferenceImageTaken != null)
                    ReferenceImageTaken(this, new ReferenceArgs(_referenceImage));
            }

            if (IsRunning && _tempData != null)
            {
                // tamper detection
                double percent = 0;
                // Byte-by-byte comparison over the bytes present in both this frame and the
                // reference frame.
                for (int i = 0; i < data.Data.Length && i < _tempData.Data.Length; i++)
                {
                    // A byte counts as changed only if it differs from the reference by more than
                    // 10.
                    if (Math.Abs(data.Data[i] - _tempData.Data[i]) > 10)
                    {
                        percent++;
                    }
                }
                // Share of changed bytes in percent, for example 300000 changed of 921600 gives
                // about 32.6.
                var value = ((percent / data.Data.Length) * 100);
                if (CurrentTamperValue != null)
                    CurrentTamperValue(this, new TamperValueArgs(value));

                // Detected fires once when the value reaches Percent. It can fire again only after
                // the value falls to Percent or below.
                if (!_isTampered)
                {
                    if (value >= Percent)
                    {
                        _isTampered = true;

                        bitmapConverter.Init(data.Format.Width, data.Format.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        _coveredImage = bitmapConverter.ByteArrayToObject(data.Data);
                        if (Detected != null)
                            Detected(this, new DetectedArgs(_referenceImage, _coveredImage));
                    }
                }
                else if (value <= Percent)
                {
                    _isTampered = false;
                }
            }
            // Frames are always forwarded unchanged, whether or not tampering was found.
            SendData(data);
        }
        
        /// <summary>
        /// Creates a reference image for futher tamper detection.
        /// </summary>
        public void MakeReferenceImage()
        {
            // Takes effect on the next received frame.
            _isReference = true;
        }
        #endregion

        #region Private fields
        private BitmapConverter bitmapConverter;
        private Image _referenceImage;
        private Image _coveredImage;
        private bool _isReference;
        private bool _isTampered;
        private VideoData _tempData;
        #endregion
        
    }
}

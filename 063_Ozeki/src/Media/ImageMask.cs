using System;
using System.Drawing;

namespace Ozeki.Media
{
    /// <summary>
    /// This class represents the ImageMask object. It is capable of removing the constant parts of an image, so it can be integrated to different objects, such as bottons, or displayed as a watermark.
    /// </summary>
    public class ImageMask : VideoHandler
    {
        private Image _maskImage;
        private Color _maskColor;
        private int sumMaskColor;
        private byte[] _rgbMask;
        private int _width;
        private int _height;

        /// <summary>
        /// Set the MaskOption of the image masking. It can be Background or Foreground. This option decides which part of the image is masked.
        /// </summary>
        public MaskOption MaskOption { get; set; }

        /// <summary>
        /// The picture that is applied as a mask to the incoming image stream.
        /// </summary>
        public Image Image
        {
            get
            {
                return _maskImage;
            }
            set
            {
                // Assigning null is ignored and the current mask is kept.
                if (value == null)
                    return;

                // Clearing the cached bytes forces the next frame to rescale and convert the new
                // mask.
                _rgbMask = null;
                _maskImage = value;
            }
        }

        /// <summary>
        /// Represents if the library processes the mask, or passes it to the next element. If it is false, it means that the library does not process the frames.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// The default construcotr of the ImageMask object.
        /// </summary>
        public ImageMask()
        {
            _maskImage = null;
            MaskOption = MaskOption.Background;
            MaskColor = Color.White;
            Difference = 10;
        }

        /// <summary>
        /// This method is the not default constructor, use this one to enter a parameter in the construction and define the path of the mask image.
        /// </summary>
        /// <param name="file">Path of the mask image.</param>
        public ImageMask(string file) : this()
        {
            _maskImage = Image.FromFile(file);
        }

        /// <summary>
        /// This method is the not default constructor, use this one to enter a parameter in the construction that defines the mask image.
        /// </summary>
        /// <param name="image">The mask image.</param>
        public ImageMask(Image image) : this()
        {
            _maskImage = image;
        }

        /// <summary>
        /// Represents the mask color as a specific color.
        /// </summary>
        public Color MaskColor
        {
            get
            {
                return _maskColor;
            }
            set
            {
                _maskColor = value;
                // The channel sum is stored so that each pixel test is one subtraction. For White
                // the sum is 255 + 255 + 255 = 765.
                sumMaskColor = value.R + value.G + value.B;
            }
        }

        /// <summary>
        /// Represents the color difference between the original color and the mask color.
        /// </summary>
        public int Difference { get; set; }

        /// <summary>
        /// This method starts or continues the masking process.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// This method stops the masking process.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// This method processes the received video stream. You must not call this method directly, it will be called automatically if there is a valid Data available in the buffer.
        /// </summary>
        /// <param name="sender">Object of the sender.</param>
        /// <param name="data">The sent VideoData.</param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            if (IsRunning && _maskImage != null)
            {
                // The mask is rescaled and converted only on the first frame, after Image is set,
                // or when the frame size changes. Otherwise the cached bytes are reused.
                if (_rgbMask == null || _width != data.Format.Width || _height != data.Format.Height)
                {
                    _width = data.Format.Width;
                    _height = data.Format.Height;
                    byte[] mask = GetMask(_width, _height);
                    // The cached mask holds 3 bytes per pixel, matching the 24-bit frame layout
                    // that the loops below index.
                    _rgbMask = ImageToByteArray.ArgbToRbg(mask);
                }

                switch (MaskOption)
                {
                    case MaskOption.Background:
                        // This loop writes into the incoming frame in place, three bytes per
                        // pixel. It assumes the frame is at least as long as the mask bytes.
                        // Matching is done on channel sums only, so different colors with the same
                        // sum are treated alike.
                        for (int i = 0; i < _rgbMask.Length; i += 3)
                        {
                            byte red = _rgbMask[i];
                            byte green = _rgbMask[i + 1];
                            byte blue = _rgbMask[i + 2];

                            // Background copies mask pixels whose sum is within Difference of the
                            // mask color sum. With White (765) and Difference 10, a sum of 760 is
                            // copied and a sum of 755 is not.
                            if (Math.Abs(red + green + blue - sumMaskColor) < Difference)
                            {
                                data.Data[i] = red;
                                data.Data[i + 1] = green;
                                data.Data[i + 2] = blue;
                            }
                        }
                        break;
                    case MaskOption.Foreground:
                        for (int i = 0; i < _rgbMask.Length; i += 3)
                        {
                            byte red = _rgbMask[i];
                            byte green = _rgbMask[i + 1];
                            byte blue = _rgbMask[i + 2];

                            // Foreground copies pixels that differ by more than Difference. A
                            // difference exactly equal to Difference is copied by neither option.
                            if (Math.Abs(red + green + blue - sumMaskColor) > Difference)
                            {
                                data.Data[i] = red;
                                data.Data[i + 1] = green;
                                data.Data[i + 2] = blue;
                            }
                        }
                        break;
                }

                SendData(data);
            }
            else
                SendData(data);
        }

        private byte[] GetMask(int width, int height)
        {
            // The mask is scaled to the frame size, read as 32-bit pixels, then reduced to 3 bytes
            // per pixel.
            return ImageToByteArray.Convert32(ResizeImage(_maskImage, width, height));
        }

        private static Image ResizeImage(Image image, int width, int height)
        {
            return new Bitmap(image, width, height);
        }
    }
}

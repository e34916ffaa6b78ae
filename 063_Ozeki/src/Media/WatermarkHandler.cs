/*
 * Blends a watermark image onto each passing video frame through an ImageBlender and then forwards
 * the frame. The image comes from a file path or an Image object. The watermark is rebuilt on the
 * first frame after Start, after a Size or image change, or after a change of frame size: the
 * image is loaded if needed, scaled to a fraction of the frame width, turned into 24-bit RGB bytes
 * and handed to the blender. Anchor, Location, alpha and white-transparency settings go straight
 * to the blender. Frames are forwarded whether or not watermarking is running.
 */
using OzekiSDK;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ozeki.Media
{
    public class WatermarkHandler : VideoHandler
    {
        private ImageBlender _imageBlender;
        private Image _watermarkImage;
        /// <summary>
        /// Holds the last frame seen; its size drives both the watermark size and the detection of
        /// size changes.
        /// </summary>
        private VideoData _videoData;
        private WatermarkResizer _resizer;
        private string _filePath;
        private bool _shouldResize;
        /// <summary>
        /// Sets the watermark width as a fraction of the frame width; the constructor sets 0.4.
        /// </summary>
        private double _size;
        private int _wWidth;
        private int _wHeight;

        public WatermarkAnchor Anchor 
        { 
            get { return _imageBlender.Anchor; }
            set { _imageBlender.Anchor = value; }
        }
        public bool IsRunning { get; private set; }
        public bool IsWhiteTransparencyEnabled 
        { 
            get { return _imageBlender.IsWhiteTransparencyEnabled; }
            set { _imageBlender.IsWhiteTransparencyEnabled = value; }
        }
        public Point Location 
        {
            get { return _imageBlender.Location; }
            set { _imageBlender.Location = value; }
        }
        /// <summary>
        /// The value is clamped to 0..255, and RemainedValue is kept at 255 minus it. For example,
        /// 300 stores 255 and 0, and -5 stores 0 and 255.
        /// </summary>
        public int AlphaValue 
        {
            get { return _imageBlender.AlphaValue; }
            set
            {
                _imageBlender.AlphaValue = ValidateIntToByte(value);
                _imageBlender.RemainedValue = 255 - _imageBlender.AlphaValue;
            }
        }
        public int WhiteTransparencyValue 
        {
            get { return _imageBlender.WhiteTransparencyValue; }
            set
            {
                _imageBlender.WhiteTransparencyValue = ValidateIntToByte(value);
            }
        }
        /// <summary>
        /// Setting Size only marks the watermark for a rebuild on the next frame processed while
        /// running.
        /// </summary>
        public double Size 
        {
            get { return _size; }
            set 
            { 
                _size = value;
                _shouldResize = true;
            }
        }

        //constructor
        public WatermarkHandler()
        {
            _imageBlender = new ImageBlender();
            _shouldResize = true;
            IsWhiteTransparencyEnabled = false;
            WhiteTransparencyValue = 255;
            IsRunning = false;
            Size = 0.4;
            AlphaValue = 255;
            Anchor = WatermarkAnchor.TopLeft;
            Location = new System.Drawing.Point(0, 0);
        }

        public WatermarkHandler(string path)
            : this()
        {
            _filePath = path;
        }

        public WatermarkHandler(Image img)
            : this()
        {
            _watermarkImage = img;
        }



        /// <summary>
        /// _videoData is updated before the rebuild because CalculateWatermarkResolution reads the
        /// frame width from it. GetBytes returns the watermark bytes as a Base64 string, and they
        /// are decoded here before going to the blender.
        /// </summary>
        public override void OnDataReceived(object sender, VideoData data)
        {

            //if resolution changes the watermark has to be resized
            if(_videoData != null)
            { 
                if(_videoData.Format.Width != data.Format.Width || _videoData.Format.Height != data.Format.Height)
                {
                    _shouldResize = true;
                }
            }
            _videoData = data;
            

            if (IsRunning)
            {
                if (_shouldResize)
                {
                    //transform resize to videodata
                    _imageBlender.WatermarkBytes = Convert.FromBase64String(GetBytes());
                }
                _imageBlender.ProcessFrame(data);
            }
         
            SendData(data);
            
        }

        /// <summary>
        /// Forces a rebuild on the next frame, so an image or size set while stopped takes effect.
        /// </summary>
        public void Start()
        {

            _shouldResize = true;
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Dropping the held Image makes GetBytes load the new file on the next rebuild.
        /// </summary>
        public void SetWatermarkImage(string path)
        {
            _filePath = path;
            _watermarkImage = null;
            _shouldResize = true;
        }

        /// <summary>
        /// Loads the image from _filePath if none is held, sizes it, converts it and clears
        /// _shouldResize. Any failure, such as a missing file, clears IsRunning, so later frames
        /// pass through unblended until Start is called again.
        /// </summary>
        private string GetBytes()
        {
            string base64FormattedImage = string.Empty;
            try
            {
                if (_watermarkImage == null)
                {
                    _watermarkImage = Image.FromFile(_filePath);
                }
                CalculateWatermarkResolution();
                base64FormattedImage = ImageToString();
                _shouldResize = false;
            }
            catch (Exception)
            {
               IsRunning = false;

            }

            return base64FormattedImage;

        }


        /// <summary>
        /// The width is the frame width × Size, capped at the image's own width, and the height
        /// keeps the image's aspect ratio. For example, a 1280-wide frame with Size 0.4 and an
        /// 800×400 image gives 512×256, while a 400×200 image is capped at 400×200.
        /// </summary>
        private void CalculateWatermarkResolution()
        {

            double ratio = (double)_watermarkImage.Width / _watermarkImage.Height;

            _wWidth = (int)(_videoData.Format.Width * Size);
            if(_wWidth > _watermarkImage.Width)
            {
                _wWidth = _watermarkImage.Width;
            }
            _wHeight = (int)(_wWidth / ratio);

        }

        /// <summary>
        /// Saves the image as BMP and takes the last width×height×3 bytes as the pixel rows. It
        /// flips those rows from BMP's bottom-up order to top-down and scales them to the computed
        /// size with one shared WatermarkResizer, whose target is updated on later calls. The
        /// blender is told the new watermark resolution.
        /// </summary>
        private string ImageToString()
        {
            if (_resizer == null)
            {
                _resizer = new WatermarkResizer(_wWidth, _wHeight);
            }
            else
            {
                _resizer.Width = _wWidth;
                _resizer.Height = _wHeight;
            }
            byte[] imageData;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                _watermarkImage.Save(ms, ImageFormat.Bmp);
                var imgBytes = ms.ToArray();
                var dataLenght = _watermarkImage.Width * _watermarkImage.Height * 3;
                var data = new byte[dataLenght];
                int offset = imgBytes.Length - dataLenght;
                Array.Copy(imgBytes, offset, data, 0, data.Length);

                imageData = FlipData(data, _watermarkImage.Width, _watermarkImage.Height);

                Ozeki.OzResolution newResolution = new Ozeki.OzResolution(_wWidth, _wHeight);
                _imageBlender.WatermarkResolution = newResolution;


            }

            return System.Convert.ToBase64String(_resizer.Resize(imageData, _watermarkImage.Width, _watermarkImage.Height));
        }


        /// <summary>
        /// Reverses row order, so output row i is input row height-1-i. With height 3 and stride 6,
        /// row 0 is copied from offset 18-0-6 = 12, which is the last row. Returns null if a copy
        /// fails.
        /// </summary>
        byte[] FlipData(byte[] data, int width, int height)
        {
            try
            {
                int bytesPerPixel = 3;
                int stride = width * bytesPerPixel;
                byte[] returner = new byte[data.Length];
                for (int i = 0; i < height; i++)
                {
                    Array.Copy(data, data.Length - stride * i - stride, returner, i * stride, stride);
                }

                return returner;
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// Clamps to the byte range 0..255.
        /// </summary>
        static int ValidateIntToByte(int input)
        {
            if (input < 0)
            {
                return 0;
            }
            if (input > 255)
            {
                return 255;
            }
            return input;
        }
    }
}

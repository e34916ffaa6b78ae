/*
 * Fits 24-bit image bytes into a fixed target size given by Width and Height, keeping the aspect
 * ratio and centring the result on a white background. A source that matches the target is
 * returned as is. A source smaller than the target in both directions is centred without scaling.
 * Otherwise it is scaled by nearest-neighbour sampling and then centred. Init recomputes the
 * ratio, the offsets and a white output buffer when the source size differs from the last one, and
 * the returned array is that shared buffer.
 */
using OzekiSDK;
using System;
using System.Linq;

namespace Ozeki.Media
{
    class WatermarkResizer
    {
        /// <summary>
        /// The _initial* fields describe the target buffer, not the input.
        /// </summary>
        private int _initialWidth;
        private int _initialHeight;
        private int _bytesPerPixel;
        private int _initialStride;
        private OzResolution _resolution;
        private int _resizedWidth;
        private int _resizedHeight;
        private byte[] _resizedImage;
        private int _resizedImageStride;
        /// <summary>
        /// Target-sized output buffer returned by Resize; later calls overwrite it.
        /// </summary>
        private byte[] _scaledImageData;
        private int _currentWidth;
        private int _currentHeight;
        private int _currentStride;
        /// <summary>
        /// Holds target size over source size, taking the smaller of the width and height ratios.
        /// </summary>
        private float _currentRatio;
        private int _currentWidthOffset;
        private int _currentWidthOffsetInByte;
        private int _currentHeightOffset;
        /// <summary>
        /// Changing the size after construction does not reallocate the buffers at once. That happens
        /// on the next Init.
        /// </summary>
        public int Width { get { return _initialWidth; } set { _initialWidth = value; _initialStride = value * _bytesPerPixel; _resolution = new OzResolution(value, _initialHeight); _currentWidth = 0; } }
        public int Height { get { return _initialHeight; } set { _initialHeight = value; _resolution = new OzResolution(_initialWidth, value); _currentWidth = 0; } }

        /// <summary>
        /// Allocates the target buffer; bytesPerPixel defaults to 3 for 24-bit RGB.
        /// </summary>
        internal WatermarkResizer(int width, int height, byte bytesPerPixel = 3)
        {
            _initialWidth = width;
            _initialHeight = height;
            _bytesPerPixel = bytesPerPixel;
            _initialStride = width * bytesPerPixel;
            _scaledImageData = new byte[height * _initialStride];
            _resolution = new OzResolution(width, height);
        }

        /// <summary>
        /// Frames that are not RAW give null. The output format carries the target resolution and
        /// the input's frame rate and timestamp.
        /// </summary>
        public VideoData Resize(VideoData data)
        {
            if (data.Format.CodecType != VideoType.RAW)
            {
                return null;
            }

            var resizedData = Resize(data.Data, data.Format.Width, data.Format.Height);
            return new VideoData(new VideoFormat(VideoType.RAW, data.Format.MaxFramerate, _resolution, OzPixelFormat.Format24bppRgb), resizedData, data.Timestamp);
        }

        /// <summary>
        /// width and height are the source size, and Init computes the ratio for it. A ratio above
        /// 1 means the source is smaller in both directions.
        /// </summary>
        public byte[] Resize(byte[] imageData, int width, int height)
        {
            if (_initialHeight == height && _initialWidth == width)
            {
                return imageData;
            }

            Init(width, height);
            if (_currentRatio > 1.0f)
            {
                return AdjustCenter(imageData);
            }
            return ResizeAndAdjustCenter(imageData, width, height);
        }

        /// <summary>
        /// Scales the source to its size × ratio and re-runs Init for the scaled size so the
        /// offsets centre it. Each output pixel is copied from source pixel (round(j/ratio),
        /// round(i/ratio)). For example, a 100×100 target and a 200×100 source give ratio 0.5, a
        /// 100×50 image and a vertical offset of 25 rows, leaving white bands above and below.
        /// </summary>
        private byte[] ResizeAndAdjustCenter(byte[] imageData, int width, int height)
        {
            // Kept because the Init call below overwrites _currentRatio.
            float overSizeRatio = _currentRatio;
            int scanline = width * _bytesPerPixel;

            InitResizedImage(width, height);
            Init(_resizedWidth, _resizedHeight);
            
            for (int i = 0; i < _resizedHeight; ++i)
            {
                double startOffsetY = scanline * Math.Round(i / overSizeRatio, 0);
                int resizedDataStartOffsetY = _resizedImageStride * i;
                for (int j = 0; j < _resizedWidth; ++j)
                {
                    int sourceOffset = (int)(startOffsetY + Math.Round(j / overSizeRatio, 0) * _bytesPerPixel);
                    int destinationOffset = resizedDataStartOffsetY + j * _bytesPerPixel;
                    Array.Copy(imageData, sourceOffset, _resizedImage, destinationOffset, _bytesPerPixel);
                }
            }

            return AdjustCenter(_resizedImage);
        }

        /// <summary>
        /// Sizes the intermediate buffer to the given size times _currentRatio, so Init for the
        /// source must already have run.
        /// </summary>
        private void InitResizedImage(int width, int height)
        {
            if (_resizedWidth == width && _resizedHeight == height)
            {
                return;
            }

            _resizedWidth = (int)(width * _currentRatio);
            _resizedHeight = (int)(height * _currentRatio);
            _resizedImageStride = _resizedWidth * _bytesPerPixel;
            _resizedImage = new byte[_resizedHeight * _resizedImageStride];
        }

        /// <summary>
        /// Returns at once when the size matches the last call. Otherwise it refills the target
        /// buffer with white (255) and records the size and stride. It then sets the offsets that
        /// centre an image of this size in the target, and the smaller of the two ratios, which
        /// keeps the aspect ratio when scaling.
        /// </summary>
        private void Init(int width, int height)
        {
            if (_currentWidth == width && _currentHeight == height)
            {
                return;
            }

            _scaledImageData = new byte[_initialHeight * _initialStride];
            for (int i = 0; i < _scaledImageData.Length; i++)
            {
                _scaledImageData[i] = (byte)255;
            }
            _currentHeight = height;
            _currentWidth = width;
            _currentStride = _currentWidth * _bytesPerPixel;

            float verticalRatio = (float)_initialWidth / width;
            float horizontalRatio = (float)_initialHeight / height;

            _currentWidthOffset = ((_initialWidth - _currentWidth) / 2);
            _currentWidthOffsetInByte = _currentWidthOffset * _bytesPerPixel;
            _currentHeightOffset = (_initialHeight - _currentHeight) / 2;
            _currentRatio = Math.Min(verticalRatio, horizontalRatio);
        }

        /// <summary>
        /// Copies each row of the current-size image into the white target buffer, shifted by the
        /// row and byte offsets from Init.
        /// </summary>
        private byte[] AdjustCenter(byte[] imageData)
        {
            for (int i = 0; i < _currentHeight; ++i)
            {
                Array.Copy(imageData, i * _currentStride, _scaledImageData, (i + _currentHeightOffset) * _initialStride + _currentWidthOffsetInByte, _currentStride);
            }
            return _scaledImageData;
        }

    }
}

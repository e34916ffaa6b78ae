/*
 * Alpha-blends a watermark, held as a packed 3-bytes-per-pixel buffer, onto a 3-bytes-per-pixel
 * video frame in place. ProcessFrameUnsafe walks every frame pixel with a pointer and hands only
 * those inside the watermark rectangle to DrawWatermarkUnsafe. ProcessFrame loops over the
 * rectangle alone and lets DrawWatermark compute array indices. Location and WatermarkResolution
 * must be set before either path runs, because their setters fill the cached fields the loops
 * read. AlphaValue and RemainedValue weight each blended byte, and the sum is divided by 255.
 */
using System.Drawing;
using Ozeki.Common;

namespace Ozeki.Media
{
	
	/// <summary>
    /// Processes the watermark which is blended on the images.
    /// </summary>
    class ImageBlender
    {

    	/// <summary>
        /// Selects the watermarks anchor. (TopLeft|TopRight)
        /// </summary>
        public WatermarkAnchor Anchor { get; set; } 
        
        /// <summary>
        /// Refreshed from each frame's format at the start of either processing path.
        /// </summary>
        private int _videoWidth;
        private int _videoHeight;
        /// <summary>
        /// Watermark column cursor kept between DrawWatermarkUnsafe calls; the TopRight path
        /// derives its column only from this value.
        /// </summary>
        private int _wmWidthPos;


        /// <summary>
        /// Cached copies of Location, written only by the Location setter.
        /// </summary>
        private int _locationX;
        private int _locationY;

        private Point _location;
        /// <summary>
        /// Sets the location on the screen where the watermark will be drawn.
        /// </summary>
        public Point Location
        {
            get => _location;
            set
            {
                // Keeps the cached coordinate fields in step with the point.
                _location = value;
                _locationX = _location.X;
                _locationY = _location.Y;
            }
        }

        private int _watermarkWidth;
        private int _watermarkHeight;

        private Ozeki.OzResolution _watermarkResolution;
        /// <summary>
        /// Sets the width and height of the watermark.
        /// </summary>
        public Ozeki.OzResolution WatermarkResolution
        {
            get => _watermarkResolution;
            set
            {
                // Keeps the cached width and height fields in step with the resolution.
                _watermarkResolution = value;
                _watermarkWidth = _watermarkResolution.Width;
                _watermarkHeight = _watermarkResolution.Height;
            }
        }
        /// <summary>
        /// Sets the alpha (aka. opacity) value.
        /// </summary>
        public int AlphaValue { get; set; }

        /// <summary>
        /// Sets the remained alpha value: 255-AlphaValue.
        /// </summary>
        public int RemainedValue { get; set; }

        /// <summary>
        /// Byte array representation of the watermark image.
        /// </summary>
        public byte[] WatermarkBytes { get; set; }

        /// <summary>
        /// Sets the status of the white transparency.
        /// </summary>
        public bool IsWhiteTransparencyEnabled { get; set; }

        /// <summary>
        /// Sets the minimum level of every color in the watermark image where WhiteTransparencyValue is applied.
        /// </summary>
        public int WhiteTransparencyValue { get; set; }
		
        /// <summary>
        /// Processes a frame in an unsafe way. 
        /// </summary>
        /// <param name="videoData">Data of a captured frame.</param>
        public unsafe void ProcessFrameUnsafe(Ozeki.Common.VideoData videoData)
        {
            byte[] _rgbImage = videoData.Data;

            _videoWidth = videoData.Format.Width;
            _videoHeight = videoData.Format.Height;

            // With stride equal to width*3, offset is always zero, so rows are taken as tightly
            // packed with no padding.
            int stride = _videoWidth * 3;
            int offset = stride - _videoWidth * 3;

            // Clamped so TopLeft drawing stops at the right edge, e.g. frame width 640, X 600,
            // watermark width 100 gives 700, clamped to 640.
            int locationRightMargin = Location.X + WatermarkResolution.Width;
            if (locationRightMargin > _videoWidth) locationRightMargin = _videoWidth;

            try
            {
                // Pinning the array keeps the pointer valid while curP steps 3 bytes per pixel
                // across the whole frame.
                fixed (byte* srcP = _rgbImage)
                {
                    byte* curP = srcP;

                    for (int y = 0; y < _videoHeight; y++)
                    {
                        for (int x = 0; x < _videoWidth; x++, curP += 3)
                        {
                            switch (Anchor)
                            {
                                case WatermarkAnchor.TopLeft:
                                    {
                                        // TopLeft keeps columns [X, rightMargin) and rows [Y,
                                        // Y+height); every other pixel only advances the pointer.
                                        if (((x < _locationX) || (x >= locationRightMargin)) || (y < _locationY)) continue;
                                        if (y >= _locationY + _watermarkHeight) continue;
                                        break;
                                    }
                                case WatermarkAnchor.TopRight:
                                    {
                                        // TopRight measures from the right edge, e.g. width 640,
                                        // watermark 100, X 10 keeps columns 530 to 629.
                                        if (((x < _videoWidth - _watermarkWidth - _locationX) || (x >= _videoWidth - _locationX)) || (y < _locationY) || (y >= _locationY + _watermarkHeight)) continue;
                                        break;
                                    }
                            }

                            DrawWatermarkUnsafe(curP, x, y);
                        }

                        curP += offset;
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }
		
		/// <summary>
        /// Draws the watermark in an unsafe way.
        /// </summary>
        /// <param name="srcP">Pointer to the captured frame data. </param>
        /// <param name="column">Column. </param>
        /// <param name="row">Row. </param>
        private unsafe void DrawWatermarkUnsafe(byte* srcP, int column, int row)
        {
            try
            {
                // Bytes in one watermark row.
                int imgOptimal = _watermarkWidth * 3;

                // For TopLeft the cursor is set from the column argument; for TopRight it comes
                // from the shared cursor, so it only matches while pixels arrive left to right.
                if (Anchor == WatermarkAnchor.TopLeft) _wmWidthPos = column - _locationX;
                // Example: watermark width 100, location (10,20), pixel (15,22) gives cursor 5 and
                // offset 5*3 + 2*300 = 615.
                int watermarkByteOffset = _wmWidthPos * 3 + (row - _locationY) * imgOptimal;

                // Despite the names, byte k of the watermark pixel always blends into byte k of
                // the frame pixel.
                int webo = watermarkByteOffset + 2;
                int webo1 = watermarkByteOffset + 1;
                int webo2 = watermarkByteOffset;

                // Advanced after the offset is taken, so the next pixel in the row reads the next
                // watermark column.
                _wmWidthPos++;

                switch (Anchor)
                {
                    case WatermarkAnchor.TopLeft:
                        {
                            if (_locationX < 0 && _wmWidthPos == _watermarkWidth + _locationX + 1)
                            {
                                _wmWidthPos = -_locationX;
                            }
                            else if (_locationX > 0 && _wmWidthPos >= _locationX + _watermarkWidth)
                            {
                                _wmWidthPos = 0;
                            }
                            else if (_wmWidthPos == _watermarkWidth)
                            {
                                _wmWidthPos = 0;
                            }
                            break;
                        }

                    case WatermarkAnchor.TopRight:
                        {
                            // Wraps after one watermark row, e.g. width 100 returns to 0 after 100
                            // pixels, which lines up with each visited row being exactly that
                            // wide.
                            if (_wmWidthPos == _watermarkResolution.Width) _wmWidthPos = 0;
                            break;
                        }
                }

                byte b = WatermarkBytes[webo];
                byte g = WatermarkBytes[webo1];
                byte r = WatermarkBytes[webo2];

                // Near-white watermark pixels leave the frame untouched, e.g. threshold 240 skips
                // (250,245,241).
                if (IsWhiteTransparencyEnabled && b >= WhiteTransparencyValue && g >= WhiteTransparencyValue && r >= WhiteTransparencyValue) return;

                // Weighted average in integers, e.g. frame 200, watermark 0, Remained 127, Alpha
                // 128 gives 25400/255 = 99.
                srcP[2] = (byte)(((srcP[2] * RemainedValue) + (b * AlphaValue)) / 0xff);
                srcP[1] = (byte)(((srcP[1] * RemainedValue) + (g * AlphaValue)) / 0xff);
                srcP[0] = (byte)((srcP[0] * RemainedValue + r * AlphaValue) / 0xff);
            }
            catch
            {
            }
        }
		
		/// <summary>
        /// Processes a frame.
        /// </summary>
        /// <param name="data">Data.</param>
        public void ProcessFrame(Ozeki.Common.VideoData data)
        {
            // Unlike the unsafe path, only the watermark rectangle is visited.
            _videoWidth = data.Format.Width;
            _videoHeight = data.Format.Height;

            try
            {
                int startX = 0;
                int startY = 0;
                int endX = 0;
                int endY = 0;

                switch (Anchor)
                {
                    case WatermarkAnchor.TopLeft:
                        {
                            // TopLeft bounds are not clamped to the frame; DrawWatermark's bounds
                            // check drops pixels that fall outside it.
                            startX = _locationX;
                            startY = _locationY;
                            endX = _watermarkWidth + _locationX;
                            endY = _watermarkHeight + _locationY;
                            break;
                        }

                    case WatermarkAnchor.TopRight:
                        {
                            // Same rectangle as the unsafe TopRight test, e.g. width 640,
                            // watermark 100, X 10 gives columns 530 up to but not including 640.
                            startX = _videoWidth - _watermarkWidth - Location.X;
                            startY = Location.Y;
                            endX = _videoWidth - Location.X;
                            endY = _watermarkHeight + Location.Y;
                            break;
                        }
                }

                for (int y = startY; y < endY; y++)
                {
                    for (int x = startX; x < endX; x++)
                    {
                        DrawWatermark(data.Data, x, y);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void DrawWatermark(byte[] data, int x, int y)
        {
            try
            {
                // Byte offset of pixel (x,y) in the packed frame, e.g. width 640 and (15,22) gives
                // 22*1920 + 45 = 42285.
                int videoLineTop = y * _videoWidth * 3 + x * 3;

                // Watermark
                int offsetWebo0 = 0;
                int offsetWebo1 = 0;
                int offsetWebo2 = 0;

                // Left edge of the watermark when X is 0; adding Location.X below turns frame
                // column into watermark column.
                int widthMargin = _videoWidth - _watermarkWidth;

                switch (Anchor)
                {
                    case WatermarkAnchor.TopLeft:
                        {
                            int pointerOffsetY = y - _locationY;
                            int pointerOffsetX = x - _locationX;
                            // Row-major offset into the watermark buffer, e.g. watermark width
                            // 100, location (10,20), pixel (15,22) gives 615.
                            int offset = pointerOffsetY * _watermarkWidth * 3 + pointerOffsetX * 3;

                            offsetWebo0 = offset;
                            offsetWebo1 = offset + 1;
                            offsetWebo2 = offset + 2;
                            break;
                        }

                    case WatermarkAnchor.TopRight:
                        {
                            // Example: width 640, watermark 100, X 10 maps frame column 530 to
                            // watermark column 530 - 540 + 10 = 0.
                            offsetWebo0 = ((y - Location.Y) * WatermarkResolution.Width) * 3 + (x - widthMargin + Location.X) * 3;
                            offsetWebo1 = ((y - Location.Y) * WatermarkResolution.Width) * 3 + (x - widthMargin + Location.X) * 3 + 1;
                            offsetWebo2 = ((y - Location.Y) * WatermarkResolution.Width) * 3 + (x - widthMargin + Location.X) * 3 + 2;
                            break;
                        }
                }

                

                // The transparency test reads the watermark before the frame bounds are checked,
                // so a skipped pixel never touches the frame.
                if (IsWhiteTransparencyEnabled && WatermarkBytes[offsetWebo2] >= WhiteTransparencyValue && WatermarkBytes[offsetWebo1] >= WhiteTransparencyValue && WatermarkBytes[offsetWebo0] >= WhiteTransparencyValue) return;

                // The overflow past the end of the frame and pixels past the right edge are
                // blocked.
                if (data.Length <= videoLineTop || x >= _videoWidth) return;

                // Same blend as the unsafe path, computed into temporaries before the frame is
                // written.
                byte b0 = (byte)((data[videoLineTop] * RemainedValue + (WatermarkBytes[offsetWebo0] * AlphaValue)) / 0xff);
                byte b1 = (byte)((data[videoLineTop + 1] * RemainedValue + (WatermarkBytes[offsetWebo1] * AlphaValue)) / 0xff);
                byte b2 = (byte)((data[videoLineTop + 2] * RemainedValue + (WatermarkBytes[offsetWebo2] * AlphaValue)) / 0xff);

                // Print to the Image
                data[videoLineTop] = b0;
                data[videoLineTop + 1] = b1;
                data[videoLineTop + 2] = b2;


            }
            catch (System.Exception)
            {

            }


        }

    }
}

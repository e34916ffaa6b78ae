using System.Drawing;
using System.Text;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Overlays the video with timestamp and text.
    /// </summary>
    public class TextOverlay : TextOverlayBase
    {
        private Font _font;
        public Brush Brush;
        public Brush Background;
        /// <summary>
        /// While true, the text size follows the frame width.
        /// </summary>
        private bool _alignFontSizeToStreamWidth = true;

        /// <summary>
        /// Sets and gets the text font.
        /// </summary>
        public Font Font
        {
            get { return _font; }
            set 
            { 
                _font = value; 
                // Setting a font switches to its fixed size.
                _alignFontSizeToStreamWidth = false;
            }

        }


        /// <summary>
        /// Creates a new TextOverlay.
        /// </summary>
        public TextOverlay()
        {
            var fontFamily = new FontFamily("Arial");
            _font = new Font(fontFamily, 16, FontStyle.Regular, GraphicsUnit.Pixel);

            Brush = Brushes.Black;
            Background = Brushes.Transparent;
        }

        /// <summary>Processes a single image with the current text at the current position.</summary>
        /// <param name="data">The imput video data.</param>
        /// <returns>The output video data.</returns>
        protected override VideoData ProcessWithPosition(VideoData data)
        {
            // The frame is always read as 24bpp here, then redrawn onto a bitmap in the frame's
            // own pixel format.
            Bitmap bitmap;
            using (var image = ToImage(data))
                bitmap = new Bitmap(image);
        

            var newBitmap = new Bitmap(bitmap.Width, bitmap.Height, data.Format.PixelFormat.AsDrawingPixelFormat());
            using (var graphics = Graphics.FromImage(newBitmap)) {
                graphics.DrawImage(bitmap, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height));

                Font font = Font;
               

                float fontsize = getFontSize(font, bitmap);

                // Sizes are in pixels, so they match the width-based size from getFontSize.
                var tempFont = new Font(font.FontFamily, fontsize, font.Style, GraphicsUnit.Pixel);

                Brush textBrush = Brush;
                Brush textBackGround = Background;

                
                var text = new StringBuilder(Text);
                if (EnableDateTime)
                {
                    text.Append(" - ").Append(OzDateTime.Now.ToString());
                }

                // Trimming removes the leading space, for example empty Text with the date gives
                // "- " followed by the date.
                var stringToDraw = text.ToString().Trim();

                

                SizeF size = graphics.MeasureString(stringToDraw, tempFont);
                // The measured text size is handed over before X and Y are read for drawing.
                SetPosition(new OzSizeF (size.Width, size.Height));

                var rectangle = new Rectangle(new Point(X, Y), Size.Round(size));
                
                if (textBackGround != Brushes.Transparent) // We don't want to draw the background, if it is transparent and we draw it
                {
                    graphics.FillRectangle(textBackGround, rectangle);
                }

                graphics.DrawString(stringToDraw, tempFont, textBrush, X, Y);
               
                bitmap.Dispose();
                
                
                bitmap = null;
            }

            byte[] bytes = ImageToByteArray.Convert24(newBitmap);
            newBitmap.Dispose();


            return new VideoData(data.Format, bytes, data.Timestamp);
        }

        /// <summary>
        /// Converts the VideoData to an image.
        /// </summary>
        /// <param name="data">The VideoData object which is converted to image.</param>
        /// <returns>The converted image.</returns>
        private Image ToImage(VideoData data)
        {
            var bc = new BitmapConverter();
            bc.Init(data.Format.Width, data.Format.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            return bc.ByteArrayToObject(data.Data);
        }

        /// <summary>
        /// Gets the calculated font size for the text overlay. (Based on the stream width if no custom font was given)
        /// </summary>
        private float getFontSize(Font font, Bitmap bitmap)
        {
            if (_alignFontSizeToStreamWidth)
            {
                // Integer division: a 640-pixel frame gives 16, and a 650-pixel frame also gives
                // 16.
                return bitmap.Width/40;
            }
            else
            {
                return font.Size;
            }
        }
    }
}

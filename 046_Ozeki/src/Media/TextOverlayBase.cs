using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class to place given text or current time on the corner of the video
    /// </summary>
    public abstract class TextOverlayBase : VideoHandler
    {
        private bool _isRunning;

        /// <summary>
        /// Text wich will show at the bottom corner of the video
        /// </summary>
        public string Text;

        /// <summary>
        /// Indicate wether to show date time of not of the bottom corner of the video
        /// </summary>
        public bool EnableDateTime;

        /// <summary>
        /// Position of the text, by default it's TopLeft
        /// </summary>
        public TextOverlayPosition Position;

        /// <summary>
        /// Postition coordinate X
        /// </summary>
        public int X;

        /// <summary>
        /// Postition coordinate Y
        /// </summary>
        public int Y;
        
        /// <summary>
        /// X default value in TopLeft corner
        /// </summary>
        protected const int DefaultX = 5;
        
        /// <summary>
        /// Y default value in TopLeft corner
        /// </summary>
        protected const int DefaultY = 5;
        
        private VideoFormat _format;

        /// <summary>
        /// Default constructor of TextOverlayBase
        /// </summary>
        public TextOverlayBase()
        {
            Text = string.Empty;
            EnableDateTime = false;
            Position = TextOverlayPosition.TopLeft;
            X = DefaultX;
            Y = DefaultY;
            _format = new VideoFormat(VideoType.Uncompressed);
        }


        /// <summary>
        /// Method to start writing text on the video
        /// </summary>
        public void Start()
        {
            _isRunning = true;
        }

        /// <summary>
        /// Method to stop writing text on the video
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Method to set up settings with incoming data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            // With an empty text and the date and time turned off, nothing is drawn and the frame
            // is passed on unchanged.
            if (!_isRunning || (string.IsNullOrEmpty(Text) && !EnableDateTime))
            {
                SendData(data);
            }
            else
            {
                // Only the size decides whether _format is replaced, and SetPosition uses _format
                // as the frame size.
                if (data.Format.Height != _format.Height || data.Format.Width != _format.Width)
                {
                    _format = data.Format;
                }

                var output = ProcessWithPosition(data);
                SendData(output);
            }
        }

        /// <summary>
        /// Method to write text on video on the given position caordinates
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual VideoData ProcessWithPosition(VideoData data)
        {
            return data;
        }

        /// <summary>
        /// Method to set position from the selected corner
        /// </summary>
        /// <param name="size"></param>
        protected void SetPosition(OzSizeF size)
        {
            // The 5-pixel margin matches DefaultX and DefaultY. For example, on a 640x480 frame
            // with text 100x20 wide, TopRight gives X = 640 - 100 - 5 = 535.
            switch (Position)
            {
                case TextOverlayPosition.TopLeft:
                    X = 5;
                    Y = 5;
                    break;
                case TextOverlayPosition.TopCenter:
                    {
                        var x = (_format.Width / 2);
                        X = (int)(x - (size.Width / 2));
                        Y = 5;
                    }
                    break;
                case TextOverlayPosition.TopRight:
                    // Text wider than the frame gives a negative X here.
                    X = (int)(_format.Width - size.Width) - 5;
                    Y = 5;
                    break;
                case TextOverlayPosition.CenterLeft:
                    {
                        X = 5;
                        var y = (_format.Height / 2);
                        Y = (int)(y - (size.Height / 2)) - 5;
                    }
                    break;
                case TextOverlayPosition.CenterCenter:
                    {
                        var x = (_format.Width / 2);
                        X = (int)(x - (size.Width / 2));

                        var y = (_format.Height / 2);
                        Y = (int)(y - (size.Height / 2));
                    }
                    break;
                case TextOverlayPosition.CenterRight:
                    {
                        // No margin is subtracted on this side, so the text touches the right
                        // edge.
                        X = (int)(_format.Width - size.Width);

                        var y = (_format.Height / 2);
                        Y = (int)(y - (size.Height / 2)) - 5;
                    }
                    break;
                case TextOverlayPosition.BottomLeft:
                    X = 5;
                    Y = (int)(_format.Height - size.Height) - 5;
                    break;
                case TextOverlayPosition.BottomCenter:
                    {
                        var x = (_format.Width / 2);
                        X = (int)(x - (size.Width / 2)) - 5;
                        Y = (int)(_format.Height - size.Height) - 5;
                    }
                    break;
                case TextOverlayPosition.BottomRight:
                    X = (int)(_format.Width - size.Width) - 5;
                    Y = (int)(_format.Height - size.Height) - 5;
                    break;
            }
        }
    }
}

namespace Ozeki
{
    /// <summary>
    /// A vertical line of the given height and thickness.
    /// </summary>
    public class OzGPC_HRVertical : OzGPC
    {
        public OzGPC_HRVertical() : this("100%", "1px")
        {
        }

        public OzGPC_HRVertical(string height, string width)
        {
            Class = "HRVertical";
            CSS.Box.Height = height;
            CSS.Box.Width = width;
            CSS.Background.ColorStr = "lightgray";
            CSSUpdate();
        }

        private HRStyle _style;

        /// <summary>
        /// The look of the line, given by the class of the style.
        /// </summary>
        public HRStyle Style
        {
            get { return _style; }
            set
            {
                RemoveClass("HR" + _style);
                _style = value;
                AddClass("HR" + value);
            }
        }
    }
}

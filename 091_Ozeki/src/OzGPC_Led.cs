namespace Ozeki
{
    /// <summary>
    /// A small round indicator whose colour shows a state.
    /// </summary>
    public class OzGPC_Led : OzGPC
    {
        private OzColor _color;

        public OzGPC_Led()
        {
            Class = "Led";
            CSS.Box.Width = "10px";
            CSS.Box.Height = "10px";
            CSS.Border.Radius = "50%";
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSSUpdate();
        }

        public OzGPC_Led(OzColor color) : this()
        {
            Color = color;
        }

        /// <summary>
        /// The fill colour of the indicator.
        /// </summary>
        public OzColor Color
        {
            get { return _color; }
            set
            {
                _color = value;
                CSS.Background.Color = value;
                CSSUpdate();
            }
        }
    }
}

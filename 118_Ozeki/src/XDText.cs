/*
 * Holds a string drawn at one point with a font size and a color. GetPoints wraps the position in
 * a one-item list, and Clone forks the position.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Text drawn at Position with a font size in pixels.
    /// </summary>
    public class XDText : XDBase
    {
        public string Text;

        public XDPoint Position;

        public int Size;

        /// <summary>
        /// When no size is given it is 12, and the color comes from XDDefaultColor.
        /// </summary>
        public XDText(string text, XDPoint position, int size = 12) : this(text, position, size, XDDefaultColor.color())
        {
        }

        public XDText(string text, XDPoint position, int size, OzColor color)
        {
            Text = text;
            Position = position;
            Size = size;
            Color = color;
        }

        public override string ShapeName
        {
            get { return "Text"; }
        }

        public override List<XDPoint> GetPoints()
        {
            // The list is new on each call, but it holds the live Position object.
            return new List<XDPoint>() { Position };
        }

        public override object Clone()
        {
            // Forks Position, so moving the copy's position leaves this text in place.
            return new XDText(Text, Position.Fork(), Size, Color);
        }
    }
}

/*
 * Combines an XDLine and an XDText into one shape whose parts are fixed at construction. Its
 * points are the line's points followed by the text's, and Clone clones each part separately.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class XDLineWithText : XDBase
    {
        public XDLine Line { get; private set; }
        public XDText Text { get; private set; }

        public XDLineWithText(XDLine line, XDText text)
        {
            this.Line = line;
            this.Text = text;
        }

        /// <summary>
        /// The getter always returns "LineWithText", so a name passed to the setter is stored in
        /// the base but never read back through this property.
        /// </summary>
        public override string ShapeName
        {
            get
            {
                return "LineWithText";
            }

            set
            {
                base.ShapeName = value;
            }
        }

        public object Clone()
        {
            return new XDLineWithText((XDLine)Line.Clone(), (XDText)Text.Clone());
        }

        /// <summary>
        /// XDLine.GetPoints builds a new list on each call, so AddRange grows only this result, in
        /// the order A, B and then the text's points.
        /// </summary>
        public override List<XDPoint> GetPoints()
        {
            var lp = Line.GetPoints();
            lp.AddRange(Text.GetPoints());
            return lp;
        }
    }
}

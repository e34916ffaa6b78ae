/*
 * Exposes the "color" and "opacity" keys of a shared CSSGenerator. Color can be used as an OzColor
 * converted through OzColorTranslator, or as raw text. Opacity is written in invariant format and
 * parsed back leniently.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;


namespace Ozeki
{
    public class ColorProperties : CSSProperties<ColorPropertiesEnum>
    {
        public ColorProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// Shares the "color" key with ColorStr, which skips the OzColorTranslator conversion.
        /// </summary>
        public OzColor Color
        {
            set { CSS.Add("color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("color")); }
        }

        public string ColorStr
        {
            set { CSS.Add("color", value); }
            get { return CSS.GetProperty("color"); }
        }

        public double Opacity
        {
            set
            {
                // Out-of-range values are dropped without a write, and so is NaN because it fails
                // both comparisons. Setting 1.5 therefore leaves any earlier opacity in place.
                if (value >= 0 && value <= 1.0)
                {
                    CSS.Add("opacity", value.ToString(CultureInfo.InvariantCulture));
                }
            }
            get
            {
                string s = CSS.GetProperty("opacity");
                return ToDoubleInvariant(s);
            }
        }

        private static double ToDoubleInvariant(string s)
        {
            var result = 0.0;
            // Null or empty text reads as 0.0.
            if (string.IsNullOrEmpty(s)) return result;

            // Commas become points first, so "1,000" parses as 1.0 rather than 1000; unparsable
            // text leaves result at 0.
            double.TryParse(
                s.Replace(',', '.'), // либо перестраховка к "0,3"
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out result
            );

            return result;
        }

        public override void RemoveCSS(ColorPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case ColorPropertiesEnum.Color:
                    CSS.Remove("color");
                    break;
                case ColorPropertiesEnum.Opacity:
                    CSS.Remove("opacity");
                    break;
            }
        }
    }
}

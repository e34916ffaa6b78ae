/*
 * Builds a CSS linear-gradient string from a direction and a list of color stops. ToString maps
 * the direction to a CSS keyword, sorts the stops by percent and appends each stop as a color code
 * followed by its percent. The constructor stores the caller's list reference, so later changes to
 * that list show up in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Lineáris gradiens
    /// </summary>
    public class OzLinearGradient
    {
        
        /// <summary>
        /// Gradiens irány
        /// </summary>
        public OzGradientDirection Dir { get; private set; }

        /// <summary>
        /// Színek
        /// </summary>
        public List<OzGradientColor> Colors { get; private set; }


        /// <summary>
        /// Lineáris gradiens példányosítása
        /// </summary>
        /// <param name="dir">Gradiens irány</param>
        /// <param name="colors">Színek</param>
        public OzLinearGradient(OzGradientDirection dir, List<OzGradientColor> colors)
        {
            Dir = dir;
            Colors = colors;
        }

        /// <summary>
        /// Front-end számára kompatibilis formátumra konvertálja a gradienst: linear-gradient(to right, #000000 0%, #ffffff 25%, ..., #858585 75%)
        /// </summary>
        /// <returns>Stringesített lineáris átmenet</returns>
        public override string ToString()
        {
            // If Dir matches no case below, this stays empty and the first stop follows the
            // opening parenthesis directly.
            var gradientDir = String.Empty;

            switch (Dir)
            {
                case OzGradientDirection.TopToBottom:
                    gradientDir = "to bottom";
                    break;
                case OzGradientDirection.LeftToRight:
                    gradientDir = "to right";
                    break;
                case OzGradientDirection.DiagonalLeftTopToRightBottom:
                    gradientDir = "to bottom right";
                    break;
            }

            var sb = new StringBuilder();
            // Sorting a copy leaves Colors untouched, and because OrderBy is stable, stops with
            // equal percent keep their input order.
            var sortedColors = Colors.OrderBy(o => o.Percent).ToList();
            foreach (var color in sortedColors)
            {
                var hexColor = OzColorTranslator.ToHtml(color.Color);
                var percent = $"{color.Percent.ToString(System.Globalization.CultureInfo.InvariantCulture)}%";
                // The leading ", " also separates the direction from the first stop: TopToBottom
                // with stops at 0 and 100 gives "linear-gradient(to bottom, <color> 0%, <color>
                // 100%)", and an empty list gives "linear-gradient(to bottom)".
                sb.Append(", ").Append(hexColor).Append(" ").Append(percent);
            }

            return $"linear-gradient({gradientDir}{sb})";
        }

    }
}

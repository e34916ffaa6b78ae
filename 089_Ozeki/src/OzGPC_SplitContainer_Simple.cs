/*
 * Shared base of the split layouts; it supplies the gradient they paint on their separators.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponensek alaposztálya:
    ///     - színátmenetes szelep szín előállítása.
    /// </summary>
    public class OzGPC_SplitContainer_Simple : OzGPC_List
    {
        protected OzLinearGradient createGradientSplitter()
        {
            // The stops at 0% and 100% use one color and those at 10% and 90% another, so both
            // edges share a color around a flat middle band.
            OzGradientColor color1 = new OzGradientColor(OzColorTranslator.FromHtml("#cad5fe"), 0);
            OzGradientColor color2 = new OzGradientColor(OzColorTranslator.FromHtml("#eceefb"), 10);
            OzGradientColor color3 = new OzGradientColor(OzColorTranslator.FromHtml("#eceefb"), 90);
            OzGradientColor color4 = new OzGradientColor(OzColorTranslator.FromHtml("#cad5fe"), 100);

            List<OzGradientColor> colors = new List<OzGradientColor>()
            {
                color1
            ,
                color2
            ,
                color3
            ,
                color4
            };

            // A left-to-right direction suits the separators of a side-by-side layout.
            return new OzLinearGradient(OzGradientDirection.LeftToRight, colors);
        }
    }
}

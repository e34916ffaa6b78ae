/*
 * Holds root-relative paths to front-page icon images as constants. The names ending in Gif
 * actually point to SVG files.
 */
using System.Windows.Forms;

namespace Ozeki
{
    public class OzAppSMSGw_Resources
    {

        public const string FrontIcoUser = "/fronticouser.svg";
        public const string FrontIcoTower = "/fronticotower.gif";
        public const string AddGif = "/add.svg";
        public const string EditGif = "/edit.svg";
        public const string FrontIcoNyilJobb = "/fronticonyiljobb.svg";
        public const string FrontIcoNyilBal = "/fronticonyilbal.svg";
    }
}

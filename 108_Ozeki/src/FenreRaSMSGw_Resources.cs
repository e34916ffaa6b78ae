/*
 * Holds the web paths of the icons that the gateway pages share, such as the tower, user, plus and
 * arrow images used in captions and headers.
 */
namespace Ozeki
{
    public class FenreRaSMSGw_Resources
    {
        public const string FrontIcoUser = "/fronticouser.svg";
        public const string FrontIcoTower = "/fronticotower.gif";
        public const string AddGif = "/addplus.svg";
        public const string EditGif = "/editplus.svg";

        public const string FrontIcoNyilJobb = "/fronticonyiljobb.svg";
        public const string FrontIcoNyilBal = "/fronticonyilbal.svg";
    }
}

/*
 * Icon holder whose Cherry property builds a new image for "/cherry.gif" on every access.
 */
namespace Ozeki
{
    public class OzGPC_BusinesIcons : OzGPC_Image
    {
        public static OzGPC_Image Cherry
        {
            get
            {
                return new OzGPC_Image("/cherry.gif");
            }
        }
    }
}

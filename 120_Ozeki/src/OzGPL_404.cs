/*
 * A layout whose whole content is the raw text "Page not found".
 */
#nullable disable
namespace Ozeki
{
    public class OzGPL_404 : OzGPC_HtmlRaw
    {
        public OzGPL_404()
            : base("Page not found")
        {
        }
    }
}

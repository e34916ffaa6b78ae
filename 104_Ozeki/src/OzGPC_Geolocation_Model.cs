/*
 * Renders the geolocation component as an empty hidden div that carries the component ID.
 */
namespace Ozeki
{
    public class OzGPC_Geolocation_Model : OzGPC_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            return $"<div id=\"{ID}\" style=\"display: none;\"></div>";
        }
    }
}

/*
 * Renders the application title as a Title div holding a Brand span and a Name span, both filled
 * from the labeling defaults at construction and changeable through the properties before
 * rendering.
 */
namespace Ozeki
{

    public class OzGPC_AppTitle : OzGPC
    {
        public string Brand { get; set; }
        public string ProductName { get; set; }


        public OzGPC_AppTitle()
        {
            this.Brand = Labeling.BrandNameLabeled;
            this.ProductName = Labeling.ProductNameLabeled;
        }

        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            System.Text.StringBuilder html = new System.Text.StringBuilder();

            html.Append("<div class=\"Title\">");
            html.Append("<span class=\"Brand\">").Append(this.Brand).Append("</span>");
            html.Append("<span class=\"Name\">").Append(this.ProductName).Append("</span>");
            html.Append("</div>");

            return html.ToString();
        }
    }
}

/*
 * Builds the component's markup: a container div holding an svg element with id plus "_MAIN",
 * carrying class, script, style, enabled and visibility attributes and empty grid and root groups,
 * followed by the rendered child items.
 */
using System.Text;
using Ozeki;

namespace Ozeki.SVG
{
	public class OzGPC_SVG_Model : OzGPC_List_Model
	{
		public override string GetHTML(OzHttpRequestParams req = null)
		{
			StringBuilder html = new StringBuilder();

			html.Append("<div id='").Append(ID).Append("' class='ozCADContainer'>");
			html.Append("<svg id='").Append(ID).Append("_MAIN'");

			Append(html, Class);
			Append(html, JS);
			Append(html, CSS);
			Append(html, Enabled);
			Append(html, Visibility);

			html.Append(">");

			html.Append("<g id='ozCADGrid'></g>");
			html.Append("<g id='ozCADRoot'></g>");

			html.Append("</svg>");

			Append(html, GetItemsCopy(), req);

			html.Append("</div>");

			return html.ToString();
		}
	}
}

/*
 * Renders the suggestion box as a text input whose key-up calls the client function suggest with
 * this ID and the key event. Class, CSS, enabled, visibility and script attributes come from the
 * shared Append helpers. A Search button that calls search with the ID follows the input.
 */
using System.Text;

namespace Ozeki
{
    public class OzGPC_SearchSuggestion_Model : OzGPC_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<input id=\"").Append(ID).Append("\"");

            builder.Append("onkeyup=\"suggest('").Append(ID);
            // autocomplete is left on; suggestions are sent separately, by the updateList call.
            builder.Append("', event);\" type=\"text\" autocomplete=\"on\"");
            //class
            Append(builder, Class);
            //css
            Append(builder, CSS);

            Append(builder, Enabled);
            Append(builder, Visibility);

            //js
            Append(builder, JS);

            builder.Append("/>");

            builder.Append("<button onclick=\"search(").Append(ID).Append(")\">Search</button>");
            return builder.ToString();
        }
    }
}

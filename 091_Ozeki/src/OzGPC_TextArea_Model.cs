/*
 * Builds the textarea markup. ID, rows, cols and name are written directly; the remaining
 * attributes go through the inherited Append helpers. Value becomes the element content.
 */
using System.Linq;
using System.Net;
using System.Text;

namespace Ozeki
{
	public class OzGPC_TextArea_Model : OzGPC_TextBox_Model
	{
		public int Rows { get; set; }

		public int Cols { get; set; }

		public override string GetHTML(OzHttpRequestParams req = null)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<textarea id=\"").Append(ID).Append("\" type=\"text\"");
			Append(sb, Class);
			sb.Append(" rows=\"").Append(Rows).Append("\" cols=\"").Append(Cols).Append("\" name=\"").Append(Name).Append("\"");
			Append(sb, Placeholder);
			Append(sb, MaxLength);
			Append(sb, SpellCheck);
			Append(sb, Enabled);
			Append(sb, AutoFocus);
			Append(sb, Visibility);
			Append(sb, IsReadOnly);
			Append(sb, Required);
			Append(sb, CSS);
			Append(sb, JS);
			Append(sb, CustomData);
			// Encoding turns "<" in the text into "&lt;" so it cannot end the element early; a
			// null Value gives empty content.
			sb.Append(">").Append(WebUtility.HtmlEncode(Value?.ToString())).Append("</textarea>");

			return sb.ToString();
		}
	}
}

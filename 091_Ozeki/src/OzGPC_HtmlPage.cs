/*
 * Page-level list component whose model renders a full HTML document. The Add helpers append raw
 * header markup, each ending in CRLF, to the model's head list.
 */
using Ozeki.Libs.Ozeki;

namespace Ozeki;

[OzA_Model(typeof(OzGPC_HtmlPage_Model), "HtmlPage")]
public class OzGPC_HtmlPage : OzGPC_List
{
	public new OzGPC_HtmlPage_Model Model => base.Model as OzGPC_HtmlPage_Model;

	public string Title
	{
		get
		{
			if (IsDisposed)
			{
				return null;
			}

			return Model.TitleAttribute;
		}

		set { Model.TitleAttribute = value; }
	}

	public void AddHeader(string text)
	{
		Model.AddHeader(text);
	}

	public void AddCharsetHeader(string charset = null)
	{
		if (string.IsNullOrEmpty(charset))
		{
			// A null or empty charset falls back to utf-8.
			charset = "utf-8";
		}

		AddHeader($"<meta charset=\"{charset}\" />\r\n");
	}

	public void AddCSS(string css)
	{
		if (string.IsNullOrEmpty(css))
		{
			return;
		}

		AddHeader($"<link type=\"text/css\" href=\"{css}\" rel=\"stylesheet\">\r\n");
	}

	public void AddViewPort()
	{
		AddHeader("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n");
	}

	public override string ToString()
	{
		// Joins the child items with ", ", and falls back to the base text when no copy is
		// available.
		var items = ItemsCopy;
		if (items != null)
		{
			return string.Join(", ", items);
		}

		return base.ToString();
	}
}

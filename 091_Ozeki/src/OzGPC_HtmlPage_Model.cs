/*
 * Renders a complete HTML document: a title when one is set, the collected header strings in the
 * head, then the child items in the body. Headers are copied under the lock, so rendering works on
 * a snapshot and AddHeader can run meanwhile.
 */
namespace Ozeki;

public class OzGPC_HtmlPage_Model : OzGPC_List_Model
{
	private List<string> _headers;

	public OzGPC_HtmlPage_Model()
	{
		_items = new List<OzGPC>();
		_headers = new List<string>();
	}

	public override string GetHTML(OzHttpRequestParams req = null)
	{
		var headersCopy = GetHeadersCopy();
		var itemsCopy = GetItemsCopy();
		var sb = new System.Text.StringBuilder();

		sb.Append("<!DOCTYPE html>");
		sb.Append("<html>\r\n");
		sb.Append("<head>\r\n");

		if (!string.IsNullOrEmpty(TitleAttribute))
		{
			sb.Append("<title>" + TitleAttribute + "</title>\r\n");
		}

		// Headers are joined with CRLF, so helpers that already end in CRLF leave blank lines
		// between them.
		sb.Append(string.Join("\r\n", headersCopy));

		sb.Append("</head>\r\n");
		sb.Append("<body>\r\n");

		Append(sb, itemsCopy, req);

		Append(sb, "\r\n</body>\r\n");
		sb.Append("</html>");

		return sb.ToString();
	}

	public List<string> GetHeadersCopy()
	{
		if (_headers == null)
		{
			return new List<string>();
		}

		lock (sync)
		{
			if (_headers == null)
			{
				return new List<string>();
			}

			var copy = new List<string>(_headers.Count);
			copy.AddRange(_headers);
			return copy;
		}
	}

	public void AddHeader(string header)
	{
		if (_headers == null)
		{
			return;
		}

		lock (sync)
		{
			if (_headers == null)
			{
				return;
			}

			_headers.Add(header);
		}
	}
}

/*
 * HTML include built from any object's ToString text; null gives an empty string.
 */
namespace Ozeki;

public class OzGPC_HtmlRaw : OzGPC_HtmlInclude
{
	public OzGPC_HtmlRaw()
	{
	}

	public OzGPC_HtmlRaw(object objectostring)
	{
		if (objectostring == null)
		{
			Html = string.Empty;
			return;
		}

		Html = objectostring.ToString();
	}
}

using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_AttachmentLabel : OzGPC_HtmlRaw
	{
	    public OzGPC_AttachmentLabel(List<string> paths)
	    {
	        // Paths are HTML-encoded before being inserted as HTML.
	        Html = string.Join("; ", paths.ConvertAll(p => System.Net.WebUtility.HtmlEncode(p)));
	    }
    }
}

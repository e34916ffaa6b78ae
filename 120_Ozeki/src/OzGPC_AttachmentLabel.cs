using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_AttachmentLabel : OzGPC_HtmlRaw
	{
	    public OzGPC_AttachmentLabel(List<string> paths)
	    {
	        // Paths are inserted as raw HTML with no encoding.
	        Html = string.Join("; ", paths);
	    }
    }
}

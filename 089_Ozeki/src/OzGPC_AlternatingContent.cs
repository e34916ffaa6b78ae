/*
 * Stacks two contents with no gap and at page load passes both element IDs and the seconds value
 * to InitAlternatingContent from AlternatingContent.js.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_AlternatingContent : OzGPC_List
{
    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> s = base.HeadElements();

        s.Add(new OzHtmlHead_Script("AlternatingContent.js"));

        return s;
    }

    public OzGPC_AlternatingContent(OzGPC content1, OzGPC content2, int sec = 1)
    {
        this.ItemDistance = "0";
        this.AddItems(new OzGPC[] { content1, content2});

        // sec is sent as a quoted string, e.g. the default gives '1'.
        this.OnLoad = "InitAlternatingContent('" + content1.ID + "', '" + content2.ID + "', '" + sec.ToString() + "');"; 
    }
}

/*
 * Holds a message's delivery events, which can be added from strings. It renders them as a list of
 * strings, as newline-separated text, or as HTML with one line per event.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki;

public class OzMessageDeliveryHistory: List<OzMessageDeliveryEvent>
{
    public void Add(string deliveryEvent) {
        base.Add(new OzMessageDeliveryEvent(deliveryEvent));
    }

    public List<string> ToStringList()
    {
        List<string> lItems= new List<string>();
        foreach (OzMessageDeliveryEvent item in this)
        {
            lItems.Add(item.ToString());
        }
        return lItems;
    }

    public override string ToString()
    {
        StringBuilder sb= new StringBuilder();
        foreach (OzMessageDeliveryEvent item in this)
        {
            sb.AppendLine(item.ToString());
        }
        return sb.ToString();
    }

    public string ToHTMLString()
    {
        StringBuilder sb= new StringBuilder();
        foreach (OzMessageDeliveryEvent item in this)
        {
            // Each event's text passes through HtmlSpecialChars, and only the appended <BR> is raw
            // markup.
            sb.AppendLine(CyneTraStrings.HtmlSpecialChars(item.ToString(), false) + "<BR>");
        }
        return sb.ToString();
    }
}

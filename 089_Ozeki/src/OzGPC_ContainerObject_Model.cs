/*
 * Renders a div whose body comes from an untyped Content value, and lets callers walk that value's
 * child components; both methods test for a single component before a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki;

public class OzGPC_ContainerObject_Model : OzGPC_Model
{
    public object Content { get; set; } = null;

    public override string GetHTML(OzHttpRequestParams req = null)
    {
        System.Text.StringBuilder b = new System.Text.StringBuilder();
        
        // The tag stays open until every attribute helper has run, so whatever they append lands
        // inside it.
        b.Append("<div id=\"").Append(ID).Append("\"");
        Append(b, Class);
        Append(b, Enabled);
        Append(b, Visibility);
        Append(b, CSS);
        Append(b, JS);
        Append(b, CustomData);
        b.Append(">");
    
        // Content of the div.
        if (Content != null)
        {
            // A number such as 5 is neither a component nor a list, so its ToString text "5" goes
            // through AppendEncoded.
            OzGPC content_gpc = Content as OzGPC;
            if (content_gpc != null)
                Append(b, content_gpc, req);
            else
            {
                System.Collections.IList content_gpc_list = Content as System.Collections.IList;
                if (content_gpc_list != null)
                    Append(b, content_gpc_list, req);
                else
                    AppendEncoded(b, Content.ToString());
            }
        }
        
        b.Append("</div>");
        return b.ToString();
    }

    public override bool IndexChildren(Func<OzGPC, bool> function)
    {
        OzGPC content_gpc = Content as OzGPC;
        if (content_gpc != null)
            return IndexChildren(content_gpc, function);

        System.Collections.IList content_gpc_list = Content as System.Collections.IList;
        if (content_gpc_list != null)
        {
            // Cast throws InvalidCastException at the first element that is not an OzGPC, so only
            // lists of components can be indexed.
            List<OzGPC> list = content_gpc_list.Cast<OzGPC>().ToList();
            return IndexChildren(list, function);
        }
       
        // Null or plain-value content has no children, so false is returned without calling the
        // function.
        return false;
    }
}

using System;
using System.Text;

namespace Ozeki;

/// <summary>
/// Model whose HTML is a div wrapping the editor text area.
/// </summary>
public class OzGPC_CodeEditor_Model : OzGPC_Input_Model
{
    /// <summary>
    /// The text area where the code is typed
    /// </summary>
    public OzGPC_TextArea Editor { get; set; }

    public override bool IndexChildren(Func<OzGPC, bool> function)
    {
        // The text area is the only child, so indexing visits just it.
        return IndexChildren(Editor, function);
    }

    /// <summary>
    /// Construct the html for the code editor
    /// </summary>
    /// <param name="req">The http request</param>
    /// <returns>The html string</returns>
    public override string GetHTML(OzHttpRequestParams req = null)
    {
        StringBuilder builder = new();
        // Attributes go inside the opening tag before it is closed; the text area HTML sits
        // between the div tags.
        builder.Append("<div id='").Append(ID).Append("'");
        Append(builder, Class);
        Append(builder, JS);
        Append(builder, CSS);
        Append(builder, Enabled);
        Append(builder, Visibility);
        builder.Append(">");
        Append(builder, Editor, req);
        builder.Append("</div>");
        return builder.ToString();
    }
}

namespace Ozeki;

/// <summary>
/// Represents an email label control intended for displaying email details.
/// </summary>
/// <remarks>OzGPC_EmailLabel is a vertical list with a small spacing between items, suitable for compact display
/// of email information in list views.</remarks>
public class OzGPC_EmailLabel : OzGPC_List
{
    /// <summary>
    /// Initializes a new instance of the OzGPC_EmailLabel class.
    /// </summary>
    /// <remarks>The instance is configured with vertical orientation and a 3-pixel spacing between items.
    /// The supplied content, form, subject, body and attachments are not processed by this constructor.</remarks>
    /// <param name="content">The content to display on the label, such as the sender or a summary.</param>
    /// <param name="form">The form reference or identifier associated with this email label.</param>
    /// <param name="subject">The subject line of the email.</param>
    /// <param name="body">The main body text of the email.</param>
    /// <param name="attachments">A list of attachment names or paths. May be empty if there are no attachments.</param>
    public OzGPC_EmailLabel(string content, string form, string subject, string body, List<string> attachments)
    {
        // Only the layout is set here; none of the constructor arguments are stored or shown, so
        // passing content, subject, body or attachments has no visible effect on this label.
        Orientation = OzListItemType.Vertical;
        // The spacing is a CSS length string, so it must carry its unit; "3px" keeps the stacked
        // lines tight for list views.
        ItemDistance = "3px";
    }
}

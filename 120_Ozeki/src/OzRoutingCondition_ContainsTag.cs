namespace Ozeki;
using System.Runtime.Serialization;

/// <summary>
/// Represents a routing condition that checks whether a message contains a specific tag and matching its tag value, used to control MessageRouting.
/// </summary>
[OzA_NiceTypeName("Tag")]
[OzA_Icon("OzIcon_postal_service/029-stamp-1.svg")]
[OzA_Description("Select the tag of the messages that should be routed.")]
[OzA_FormHeader(DescriptionLabel = "Select the tag of the messages that should be routed.")]
[DataContract(Name = "OzRoutingCondition_ContainsTag", Namespace = "Ozeki")]
public class OzRoutingCondition_ContainsTag : OzRoutingCondition {
    /// <summary>
    /// Defines a routing condition that checks whether a message contains a specific tag and matching its tag value, used to control message routing.
    /// </summary>
    public OzRoutingCondition_ContainsTag() { }

    /// <summary>
    /// Represents a routing condition that checks whether a message contains a specific tag and matching its tag value, used to control message routing.
    /// </summary>
    public OzRoutingCondition_ContainsTag(string? tagName, string? tagContent) {
        TagName = tagName;
        TagContent = tagContent;
    }

    /// <summary>
    /// Gets or sets the name of the tag the message must contain.
    /// </summary>
    [OzA_Form("ContainsTagName", Order = 65, Label = "Tag name", GroupBox = "Tag",
        Description = "This route will be used if the message contains the following tag: ",
        Popup = "Enter the tag name",
        TabPage = "General",
        Below =
        "Examples:<br><i>Tag name:</i> <B>MessageType</B>" +
        "<BR>")]
    [DataMember]
    public string? TagName { get; set; }

    /// <summary>
    /// Gets or sets the pattern the tag value must match.
    /// </summary>
    [OzA_Form("ContainsTagValue", Order = 66, Label = "Tag value", GroupBox = "Tag",
        Popup = "Enter the tag content. (This can be a regular expression)",
        TabPage = "General",
        Below =
        "Examples:<br><i>Tag content:</i> <B>SMS</B>" +
        "<BR><i>Tag content:</i> <B>SMS.*</B>" +
        "<BR>")]
    [DataMember]
    public string? TagContent { get; set; }

    /// <summary>
    /// Gets the name of the routing condition, which is composed of the tag name and tag value. This method returns a combined string representation of the tag name and its corresponding value, or 'No tag matching is configured.' if the tag name is not set.
    /// </summary>
    protected override string GetName() {
        // Only the tag name decides this text; a missing value still shows the name with an empty
        // value.
        if (String.IsNullOrEmpty(TagName)) {
            return "No tag matching is configured.";
        }

        return "Tag name: " + TagName + " Tag value : " + TagContent;
    }

    /// <summary>
    /// Determines whether the given message contains the tag specified by TagName and whether its tag value matches the configured TagContent. Returns false if the tag is missing or the tag value doesn't match.
    /// </summary>
    public override bool Match(OzMessage env) {
        if (env == null) {
            return false;
        }

        // Match does not check Configured, so a tag name set with an empty TagContent still tests
        // the value against that empty pattern.
        if (!env.Tags.ContainsTag(TagName)) {
            return false;
        }

        string tagValue = env.Tags.GetTag(TagName);

        // The tag value is compared with the same pattern matching as addresses, so it can be
        // exact text or a slash-delimited regular expression.
        return CyneTraStrings.PatternMatch(TagContent, tagValue);
    }

    /// <summary>
    /// Determines whether the TagName and TagContent are configured; returns true if both are set, otherwise false.
    /// </summary>
    public override bool Configured() {
        // Both name and value are required for the condition to count as configured.
        return !String.IsNullOrEmpty(TagName) && !String.IsNullOrEmpty(TagContent);
    }
}

namespace Ozeki;
using System.Runtime.Serialization;

/// <summary>
/// Represents a routing condition that matches messages based on the sender's address.
/// </summary>
[OzA_NiceTypeName("From")]
[OzA_Icon("ConditionFrom.svg")]
[OzA_Description("Select the senders of the messages that should be routed.")]
[OzA_FormHeader(DescriptionLabel = "Select the senders of the messages that should be routed.")]
[DataContract(Name = "OzRoutingCondition_From", Namespace = "Ozeki")]
public class OzRoutingCondition_From : OzRoutingCondition {
    /// <summary>
    /// Gets or sets the pattern that the sender's phone number or e-mail address must match.
    /// </summary>
    [OzA_Form("FromPattern", Order = 50, GroupBox = "From address",
        Description = "This route will be used if the sender address matches the following: ",
        Label = "Sender", TabPage = "General",
        Popup = "Enter the exact address or a regular expression. Leave blank to match all. A regular expression starts and ends with a slash (/).",
        Below = "Examples:<br><i>+15555550123</i> <B>exact phone number</B>" +
            "<BR><i>/[+]3670.*/</i> <B>all phone numbers</B>" +
            "<BR><i>/([+]3670.*)|(0670.*)/</i> <B>all phone numbers</B>" +
            "<BR><i>myemail@address.example</i> <B>exact e-mail</B>" +
            "<BR><i>/.*@mydomain.example/</i> <B>all emails</B>" +
            "<BR>")]
    [DataMember]
    public string FromPattern { get; set; } = null!;

    /// <summary>
    /// Gets the human-readable name of the "From" condition, which specifies message sender criteria.
    /// </summary>
    protected override string GetName() {
        // An empty pattern yields a descriptive text instead of "From: " with nothing after it.
        if (!Configured()) {
            return "No from address matching condition defined.";
        }

        return $"From: {FromPattern}";
    }

    /// <summary>
    /// Represents a routing condition that matches messages based on the sender's phone number or email address.
    /// </summary>
    public OzRoutingCondition_From() { }

    /// <summary>
    /// Determines whether the specified message matches the FromPattern filter. Returns false if the message or FromAddress is null, the Configured() method returns false, or if the FromAddress does not match the FromPattern.
    /// </summary>
    public override bool Match(OzMessage env) {
        // An unconfigured condition matches nothing, even though the form text says a blank
        // pattern matches all; a message with no sender address also never matches.
        if (env == null || String.IsNullOrEmpty(env.FromAddress) || !Configured()) {
            return false;
        }

        // The pattern is either an exact address or a regular expression enclosed in slashes, as
        // described on the form.
        return CyneTraStrings.PatternMatch(FromPattern, env.FromAddress);
    }

    /// <summary>
    /// Determines whether the FromPattern is non-empty, indicating the condition is properly configured.
    /// </summary>
    public override bool Configured() {
        return !String.IsNullOrEmpty(FromPattern);
    }
}

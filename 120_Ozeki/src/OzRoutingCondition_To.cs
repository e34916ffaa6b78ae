/*
 * Routes a message when its recipient address matches ToPattern through
 * CyneTraStrings.PatternMatch. The form describes that pattern as an exact address or a
 * slash-wrapped regular expression. Configured is true only for a non-empty pattern.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("To")]
[OzA_Icon("ConditionTo.svg")]
[OzA_Description("Select the recipients of the messages that should be routed.")]
[OzA_FormHeader(DescriptionLabel = "Select the recipients of the messages that should be routed.")]
[DataContract(Name = "OzRoutingCondition_To", Namespace = "Ozeki")]
public class OzRoutingCondition_To : OzRoutingCondition
{
    public OzRoutingCondition_To()
    {
    }

    [OzA_Form("ToPattern", Order = 55, Label = "Recipient", GroupBox = "To address", Description = "This route will be used if the recipient address matches the following: ", Popup = "Enter the exact address or a regular expression. Leave blank to match all.", TabPage = "General", Below = "Examples:<br><i>+36201234567</i> <B>exact phone number</B><BR><i>/[+]3670.*/</i> <B>all phone numbers</B><BR><i>/([+]3670.*)|(0670.*)/</i> <B>all phone numbers</B><BR><i>myemail@address.com</i> <B>exact e-mail</B><BR><i>/.*@mydomain.com/</i> <B>all emails</B><BR>")]
    [DataMember]
    public string ToPattern { get; set; }

    protected override string GetName()
    {
        // The display name reports the unset state instead of showing an empty "To: ".
        if (!Configured())
            return "No to address matching condition defined.";
        return "To: " + ToPattern;
    }

    public override bool Match(OzMessage? env)
    {
        // A null message, empty ToAddress or blank pattern all return false before matching is
        // attempted.
        if (env == null || string.IsNullOrEmpty(env.ToAddress) || !Configured())
            return false;
        return CyneTraStrings.PatternMatch(ToPattern, env.ToAddress);
    }

    public override bool Configured()
    {
        return !string.IsNullOrEmpty(ToPattern);
    }
}

/*
 * Routes a message when its text matches ContentPattern, using the shared
 * CyneTraStrings.PatternMatch. The form help describes that pattern as exact text or a
 * slash-delimited regular expression. An empty pattern marks the condition unconfigured.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Message text")]
[OzA_Icon("ConditionContent.svg")]
[OzA_Description("Select the content of the messages that should be routed.")]
[OzA_FormHeader(DescriptionLabel = "Select the content of the messages that should be routed.")]
[DataContract(Name = "OzRoutingCondition_Text", Namespace = "Ozeki")]
public class OzRoutingCondition_Text : OzRoutingCondition
{
    public OzRoutingCondition_Text()
    {
    }

    [OzA_Form("ContentPattern", Label = "Text", Order = 40, GroupBox = "Message text", TabPage = "General", Description = "This route will be used if the message text matches the following: ", Popup = "Enter the exact content or a regular expression. Patterm matching is case insensitive. e.g.: To find a certain word you may use the following regular expression: /.*myword.*/. Leave blank to match all.", Below = "Examples:<br><i>Hello world</i> <B>exact match</B><BR><i>/^Hello.*/</i> <B>starts with</B><BR><i>/.*world.*/</i> <B>contains</B><BR><i>/[0-9]+/</i> <B>numbers only</B><BR><i>/(.*start.*)|(.*run.*)/</i> <B>contains start or run</B><BR>")]
    [DataMember]
    public string ContentPattern { get; set; }

    protected override string GetName()
    {
        // The display name reports the unset state instead of showing an empty "Message text: ".
        if (!Configured())
            return "No message text matching condition defined.";
        return "Message text: " + ContentPattern;
    }

    public override bool Match(OzMessage? env)
    {
        // A null message, empty text or blank pattern all yield false before the matcher is
        // called, so PatternMatch never receives a null or empty subject or pattern from here.
        if (env == null || string.IsNullOrEmpty(env.Text) || !Configured())
            return false;
        return CyneTraStrings.PatternMatch(ContentPattern, env.Text);
    }

    public override bool Configured()
    {
        return !string.IsNullOrEmpty(ContentPattern);
    }
}

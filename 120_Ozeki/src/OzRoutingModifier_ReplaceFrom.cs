/*
 * Rewrites the sender address. A plain setting substitutes the address outright; a setting that
 * starts with a slash applies a /find/replace/ regular-expression edit. The setting defaults to
 * empty, in which case ShouldApply is false; when the step is applied, Process always accepts.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Sender address")]
[OzA_Icon("OzPCI_AddressModifier.svg")]
[OzA_Description("You can replace the message sender address.")]
[OzA_FormHeader(DescriptionLabel = "You can replace the message sender address.")]
[DataContract(Name = "OzRoutingModifier_ReplaceFrom", Namespace = "Ozeki")]
public class OzRoutingModifier_ReplaceFrom : OzRoutingModifier
{
    [OzA_Form("ReplaceFromAddress", Label = "From", Type = typeof(OzGPC_TextBox), TabPage = "General", LabelPosition = OzA.LabelPosition.Before_middle_left, Description = "Replace the message recipient address to the following:", GroupBox = "Replace the 'From' address", Below = "Examples:<BR>+4412345678 <b>Exact phone number</b><BR>/^(.*)/+36$1/ <b>Add prefix +36</b><BR>/^...(.*)/$1/ <b>Remove first 3 characters</b><BR>", Popup = "By using slashes, you can use regular expressions to modify the address. The first part is the match pattern, the second part is the replace string.", Order = 90)]
    [DataMember]
    public string ReplaceFromAddress { get; set; }

    public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
    {
        // Only null falls back to the base Process. An empty string reaches the plain branch and
        // sets the sender to empty.
        if (ReplaceFromAddress == null)
            return base.Process(message, out result);

        // A leading slash selects regex mode, so "/^(.*)/+36$1/" turns 201234567 into
        // +36201234567.
        if (ReplaceFromAddress.StartsWith("/"))
            message.FromAddress = RegexReplace(message.FromAddress, ReplaceFromAddress);
        else
            message.FromAddress = ReplaceFromAddress;

        result = OzRoutingModifier_ResultType.Accept;
        return true;
    }

    public static string RegexReplace(string subject, string pattern)
    {
        // Splitting "/^...(.*)/$1/" gives "", "^...(.*)", "$1" and "". The first element is the
        // text before the opening slash, so find and replace sit at indexes 1 and 2.
        string[] patterns = pattern.Split('/');

        // With fewer than three parts there is no find/replace pair, and the address is returned
        // unchanged.
        if (patterns.Length < 3)
            return subject;

        string find = patterns[1];
        string replace = patterns[2];

        // Regex.Replace replaces every match, and $1 in the replacement refers to the first
        // capture group.
        string result = System.Text.RegularExpressions.Regex.Replace(subject, find, replace);

        if (result != subject)
            return result;

        return subject;
    }

    protected override string GetName()
    {
        // An empty setting is reported as leaving the address untouched, matching ShouldApply
        // returning false.
        if (string.IsNullOrEmpty(ReplaceFromAddress))
            return "The from address is not going to be modified";

        return "Replace from: " + ReplaceFromAddress;
    }

    public override bool ShouldApply()
    {
        return !string.IsNullOrEmpty(ReplaceFromAddress);
    }

    public OzRoutingModifier_ReplaceFrom()
    {
        ReplaceFromAddress = String.Empty;
    }
}

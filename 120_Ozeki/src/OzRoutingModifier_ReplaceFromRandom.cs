/*
 * Routing modifier that sets a message's sender to an address chosen uniformly at random from the
 * configured list, which is parsed again from ReplaceFromAddresses on every call. An empty list
 * makes ShouldApply false, gives a name saying nothing changes, and hands Process to the base
 * class.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Random sender address")]
[OzA_Icon("OzPCI_AddressModifier.svg")]
[OzA_Description("You can replace the message sender address with one picked at random from a list.")]
[OzA_FormHeader(DescriptionLabel = "You can replace the message sender address with one picked at random from a list.")]
[DataContract(Name = "OzRoutingModifier_ReplaceFromRandom", Namespace = "Ozeki")]
public class OzRoutingModifier_ReplaceFromRandom : OzRoutingModifier
{
    static readonly char[] _separators = { ',', ';', '\r', '\n' };

    [OzA_Form("ReplaceFromAddresses", Label = "From", Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Replace the 'From' address", Description = "Replace the message sender address with one of the following:", Below = "One address per line, or separated by commas.", Order = 90)]
    [DataMember]
    public string ReplaceFromAddresses { get; set; }

    string[] addresses()
    {
        // Entries are split on commas, semicolons and line breaks, then trimmed, and
        // whitespace-only ones are dropped: "A, B;\r\n\r\n C" gives A, B and C. The null guard
        // covers instances read back by the data contract serializer, which skips the constructor.
        return (ReplaceFromAddresses ?? string.Empty).Split(_separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
    {
        string[] list = addresses();
        if (list.Length == 0)
            return base.Process(message, out result);

        // Random.Shared may be called from several threads at once; Next(3) picks index 0, 1 or 2.
        message.FromAddress = list[Random.Shared.Next(list.Length)];
        result = OzRoutingModifier_ResultType.Accept;
        return true;
    }

    protected override string GetName()
    {
        string[] list = addresses();
        if (list.Length == 0)
            return "The from address is not going to be modified";

        return "Replace from one of: " + string.Join(", ", list);
    }

    public override bool ShouldApply()
    {
        return addresses().Length > 0;
    }

    public OzRoutingModifier_ReplaceFromRandom()
    {
        ReplaceFromAddresses = String.Empty;
    }
}

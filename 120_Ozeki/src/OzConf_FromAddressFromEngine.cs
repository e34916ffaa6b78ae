/*
 * Holds one setting, the default sender address given to incoming messages, which the data
 * contract serializes. Its form attribute puts the field on the Advanced tab, in a hidden group
 * box, with its label above.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    [DataContract(Name = "OzConf_FromAddressFromEngine", Namespace = "Ozeki")]
    public class OzConf_FromAddressFromEngine
    {
        private const string groupBoxName = "From address (incoming)";
	    private const string TABPAGE_ADVANCED = "Advanced";

        [DataMember]
        [OzA_Form("Sender address", TabPage = TABPAGE_ADVANCED
            , GroupBox = groupBoxName, Order = 500, GroupBoxHidden = true,
            Label = "From", LabelPosition = OzA.LabelPosition.Above,
            Description = "Specify the sender address for incoming messages. This can be a phone number for SMS, an e-mail address or any other address you wish to use as the default message sender.")]
        public string SenderAddress { get; set; }
    }
}

/*
 * A routing modifier that exchanges a message's sender and recipient addresses when a checkbox
 * setting is on. The flag controls only ShouldApply and the summary text. Process swaps
 * unconditionally and relies on the routing rule to skip modifiers whose ShouldApply is false.
 */
using ObmeLia.Security;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Swap from/to")]
    [OzA_FormHeader(DescriptionLabel = "It can swap the originator and the sender of the message.")]
    [OzA_Description("It can swap the originator and the sender of the message.")]
    [OzA_Icon("OzPCI_SwapSenderAndReceiver.svg")]
    [DataContract(Name = "OzRoutingModifier_SwapSenderAndReceiver", Namespace = "Ozeki")]
    public class OzRoutingModifier_SwapSenderAndReceiver : OzRoutingModifier
    {
        #region Fields

        [DataMember]
        [OzA_Form("Content",
        Label = "",
        LabelPosition = OzA.LabelPosition.Before_middle_right,
        GroupBox = "Swap sender and receiver",
        TabPage = "General",
        Type = typeof(OzGPC_CheckBox),
        After = "Swap the 'To' and the 'From' address",
        Description = "If you setup a message gateway, you may wish to swap the sender and receiver address.")]
        public bool SwapSenderAndReceiver { get; set; }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Off by default, so the default modifier list that every new rule receives does not
        /// reverse addresses until this is enabled.
        /// </summary>
        public OzRoutingModifier_SwapSenderAndReceiver()
        {
            SwapSenderAndReceiver = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Keeps the original From in a temporary so both values survive the exchange; for example,
        /// From A, To B becomes From B, To A.
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
            string temp = message.FromAddress;
            message.FromAddress = message.ToAddress;
            message.ToAddress = temp;
            result = OzRoutingModifier_ResultType.Accept;
            return true;
        }

        protected override string GetName()
        {
            if (SwapSenderAndReceiver)
            {
                return "The 'To' and 'From' address will be swapped";
            }
            return "The 'To' and 'From' address will not be swapped";
        }

        public override bool ShouldApply()
        {
            return SwapSenderAndReceiver;
        }

        #endregion Methods
    }
}

/*
 * Registers the five indication message types (voice, fax, e-mail, video and combined) as the
 * children this type selector offers, and then lets the base class register its own.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "An indication message is a type of message that is sent to indicate the arrival of a voicemail message, a fax, an e-mail or a video message. The indication for these different types of messages can be specified separately or together.")]
    public class OzGPC_TypeSelector_SMSMessage_IndicationMessages : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzSMSMessage_Indication_Voice));
            RegisterChildEntityType(typeof(OzSMSMessage_Indication_Fax));
            RegisterChildEntityType(typeof(OzSMSMessage_Indication_Email));
            RegisterChildEntityType(typeof(OzSMSMessage_Indication_Video));
            RegisterChildEntityType(typeof(OzSMSMessage_Indication_Combined));
            // The base call comes last, so these five types are registered before anything the
            // base adds.
            base.RegisterChildTypes();
        }
    }
}

/*
 * Form model for sending an SMS: OzA_Form attributes place To as a 60px-high text area in the
 * General tab's Recipient group and attach the message.
 */
namespace Ozeki
{
    public class OzSMSMessageSend
    {
        [OzA_Form("To", Label =  "To", Type = typeof(OzGPC_TextArea), Order =  -2, TabPage = "General", GroupBox = "Recipient", CSSStyle = "height: 60px;" )]
        public string To { get; set; }
        
        [OzA_Form("SMSMessage")]
        public OzMessage message { get; set; }

        public OzSMSMessageSend()
        {
        }

        public OzSMSMessageSend(OzMessage message)
        {
            this.message = message;
        }
    }
}

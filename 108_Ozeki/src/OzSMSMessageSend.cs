namespace Ozeki
{
    using System;
    using System.Security.Permissions;

    public class OzSMSMessageSend
        {
            /// <summary>
            /// Listed first on the General tab (Order -2) so the recipient box sits above the
            /// message fields.
            /// </summary>
            [OzA_Form("To", Label = "To", Type = typeof(OzGPC_TextArea), Order = -2, TabPage = "General", GroupBox = "Recipient", CSSStyle = "height: 60px;")]
            public string To { get; set; }

            /// <summary>
            /// Gets or sets the SMS message.
            /// </summary>
            /// <value>The SMS message.</value>
            [OzA_Form("SMSMessage")]
            public OzSMSMessage SMSMessage { get; set; }
		
            /// <summary>
            /// Initializes a new instance of the <see cref="OzSMSMessageSend"/> class.
            /// </summary>
            public OzSMSMessageSend()
		    {
		
            }

            /// <summary>
            /// Wraps an existing message for sending, leaving the recipient to be filled in by the
            /// form.
            /// </summary>
            public OzSMSMessageSend(OzSMSMessage smsMessage)
            {
                SMSMessage = smsMessage;
            }

        }
}

/*
 * Form button that calls ClearCache on an IMAP e-mail client when clicked, once SetValue has given
 * it that client.
 */
namespace Ozeki
{
    internal class OzGPC_Button_MailboxReset : OzGPC_Button, IInput, IName
    {
        private OzC_EmailClient_IMAP _emailClient;

        public OzGPC_Button_MailboxReset() : base("Mailbox reset") { }

        public override Ozeki.OzEventPropagation CallOnClick(Ozeki.OzAjaxUpdateArgs e)
        {
            if (_emailClient != null)
            {
                _emailClient.ClearCache();
            }

            // Returned whether or not a client was set.
            return Ozeki.OzEventPropagation.Kill;
        }

        public string Name
        {
            get;
            set;
        }

        public void SetValue(object value)
        {
            // Any value that is not an OzC_EmailClient_IMAP is ignored and keeps the client set
            // earlier, if any.
            OzC_EmailClient_IMAP emailClient = value as OzC_EmailClient_IMAP;

            if (emailClient == null)
            {
                return;
            }
            _emailClient = emailClient;
        }

        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Echoes the submitted string and always reports success.
            to = from;
            return true;
        }
    }
}

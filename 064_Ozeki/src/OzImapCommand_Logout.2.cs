using System.Text;

namespace Ozeki
{
    /// <summary>Stores the parameters and returns the response of the LOGOUT IMAP command.</summary>
    class OzImapCommand_Logout : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("* BYE Logging out\r\n");
            sb.Append(Tag + " OK Logout completed.\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returning true makes the connection close once the BYE and the tagged OK have been
        /// written.
        /// </summary>
        public override bool CloseAfterWrite()
        {
            return true;
        }
    }
}

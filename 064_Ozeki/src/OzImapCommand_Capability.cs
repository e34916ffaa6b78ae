/*
 * Answers CAPABILITY with one untagged list and a tagged OK, choosing the list by session state.
 * Before login it advertises AUTH=PLAIN and ENABLE; afterwards it advertises mailbox extensions
 * such as UNSELECT, NAMESPACE and MOVE.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>Stores the parameters and returns the response of the CAPABILITY IMAP command.</summary>
    class OzImapCommand_Capability : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("* CAPABILITY " + capabilites() + "\r\n");
            sb.Append(Tag + " OK Capability completed.\r\n");
            return sb.ToString();
        }
        
        private string capabilites()
        {
            if (Session.CurrentState == OzImapStateType.NotAuthenticated)
            {
                return NonAuthenticatedCapabilites();
            }
            return AuthenticatedCapabilites();
        }
		
		public static string NonAuthenticatedCapabilites()
		{
			return "IMAP4rev1 LITERAL+ SASL-IR LOGIN-REFERRALS ID ENABLE IDLE AUTH=PLAIN";
		}

		/// <summary>
		/// Also embedded in the LOGIN success reply, so changes here show in both places.
		/// </summary>
		public static string AuthenticatedCapabilites()
		{
			return "IMAP4rev1 LITERAL+ SASL-IR LOGIN-REFERRALS ID IDLE UNSELECT CHILDREN NAMESPACE UIDPLUS LIST-EXTENDED WITHIN MOVE";
		}
    }
}

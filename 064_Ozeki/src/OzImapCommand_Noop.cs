/*
 * Handles NOOP: in the Selected state all pending mailbox updates are appended before the tagged
 * OK.
 */
using System.Text;

namespace Ozeki
{
    class OzImapCommand_Noop : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            var sb = new StringBuilder();
            if (Session.CurrentState == OzImapStateType.Selected)
                Session.AppendUpdateMessagesAll(sb, int.MaxValue);

            sb.Append(Tag + " OK Noop completed.\r\n");
            return sb.ToString();
        }
    }
}

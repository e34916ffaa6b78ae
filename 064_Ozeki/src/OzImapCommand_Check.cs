/*
 * Answers CHECK with OK. When a mailbox is selected, it first adds the session's pending message
 * updates, with no limit on how many.
 */
using System.Text;

namespace Ozeki
{
    internal class OzImapCommand_Check : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            StringBuilder sb = new StringBuilder();
            if(this.Session.CurrentState == OzImapStateType.Selected)
            {
                this.Session.AppendUpdateMessagesAll(sb, int.MaxValue);
            }
            sb.Append(this.Tag + " OK Check completed.\r\n");
            return sb.ToString();
        }
    }
}

/*
 * Answers IMAP STATUS. AppendCommandParams chops off the quoted folder name and looks up its
 * queue. If the rest is a parenthesised item list, it builds one status flag object per recognised
 * item, each bound to that queue. GetResponseSafe joins the outputs of those objects into a single
 * untagged STATUS line plus the tagged OK. _statusFlags stays null when the folder is unknown or
 * the list lacks its parentheses, and the reply is then NO.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class OzImapCommand_Status : OzImapCommand
    {
        private string _folderName;
        /// <summary>
        /// Null until a valid item list has been parsed, and empty if no item name was recognised.
        /// </summary>
        private List<OzImapStatusFlag> _statusFlags;

        public override void AppendCommandParams(string commandParams)
        {
            this._folderName = CyneTraStrings.ChopQuotedVar(ref commandParams, '"', '\0');
            string sysQKey = OzImapFolderNameMatch.ConvertToSystemQKey(this._folderName, base.Session);
            OzQManager qm = base.Session.C.Msg.Qm;
            if (!qm.ContainsKey(sysQKey))
            {
                return;
            }
            OzQueue oldItem = qm[sysQKey];
            commandParams = commandParams.Trim();
            // Three characters is the shortest list, such as "(X)". For example, "(MESSAGES
            // UIDNEXT)" yields the inner text "MESSAGES UIDNEXT".
            if (commandParams.Length >= 3 )
            {
                bool cond1 = commandParams.StartsWith("(");
                bool cond2 = commandParams.EndsWith(")");
                if (cond1 && cond2)
                {
                    string flags = commandParams.Substring(1, commandParams.Length - 2);
                    this._statusFlags = this.createStatusFlags(flags, oldItem);
                }
            }
        }

        private string buildStatusFlags()
        {
            StringBuilder builder = new StringBuilder();
            foreach (OzImapStatusFlag flag in this._statusFlags)
            {
                builder.Append(" ");
                builder.Append(flag.CreateResponse());
            }
            // Each item is prefixed with a space and the leading one is trimmed, giving for
            // example "MESSAGES 5 UIDNEXT 9".
            return builder.ToString().Trim();
        }

        private List<OzImapStatusFlag> createStatusFlags(string flags, OzQueue q)
        {
            List<OzImapStatusFlag> list = new List<OzImapStatusFlag>();
            // Pieces are split on single spaces. Unknown names, and the empty pieces left by
            // doubled spaces, get null from the factory and are dropped.
            foreach (string str in flags.Split(new char[] { ' ' }))
            {
                OzImapStatusFlag flag = OzImapStatusFlagFactory.Create(str);
                if (flag != null)
                {
                    flag.Q = q;
                    list.Add(flag);
                }
            }
            return list;
        }

        protected override string GetResponseSafe()
        {
            if (this._statusFlags == null)
            {
                return base.GetResponse_NO("No status for that name.");
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(
                "* STATUS \"" + 
                this._folderName + 
                "\" (" + 
                this.buildStatusFlags() + 
                ")\r\n" 
            );
            builder.Append(base.Tag + " OK Status completed.\r\n");
            return builder.ToString();
        }
    }
}

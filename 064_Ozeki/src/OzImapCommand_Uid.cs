/*
 * Dispatches IMAP UID commands to a subcommand. The first word of the params, in any case, picks
 * COPY, FETCH, SEARCH, STORE, EXPUNGE or MOVE. That subcommand receives this command's session and
 * tag, then the remaining params. Later command data, the close-after-write decision and the
 * response are all forwarded to it. An unrecognised name leaves _subcommand null, so data is
 * dropped, closing falls back to the base and the reply is BAD.
 */
namespace Ozeki
{
    using System;

    internal class OzImapCommand_Uid : OzImapCommand
    {
        private OzImapCommand _subcommand;

        public override void AppendCommandData(string commandData)
        {
            if (this._subcommand != null)
            {
                this._subcommand.AppendCommandData(commandData);
            }
        }

        public override void AppendCommandParams(string commandParams)
        {
            // For "FETCH 1:5 (FLAGS)", this chops off "FETCH" and leaves "1:5 (FLAGS)" for the
            // subcommand.
            string subcommandName = CyneTraStrings.ChopFront(ref commandParams, " ");
            this._subcommand = this.createSubcommand(subcommandName);
            if (this._subcommand != null)
            {
                // The session and tag are copied before the params are passed on, so the
                // subcommand's parsing and its tagged reply use this command's context.
                this.setupSubcommand();
                this._subcommand.AppendCommandParams(commandParams);
            }
        }

        public override bool CloseAfterWrite()
        {
            if (this._subcommand == null)
            {
                return base.CloseAfterWrite();
            }
            return this._subcommand.CloseAfterWrite();
        }

        private OzImapCommand createSubcommand(string subcommandName)
        {
            string sName = subcommandName.ToUpperInvariant();
            if (sName != null)
            {
                if (sName == "COPY")
                {
                    return new OzImapCommand_Uid_Copy();
                }
                if (sName == "FETCH")
                {
                    return new OzImapCommand_Uid_Fetch();
                }
                if (sName == "SEARCH")
                {
                    return new OzImapCommand_Uid_Search();
                }
                if (sName == "STORE")
                {
                    return new OzImapCommand_Uid_Store();
                }
                if (sName == "EXPUNGE")
                {
                    return new OzImapCommand_Uid_Expunge();
                }
                if (sName == "MOVE")
                {
                    return new OzImapCommand_Uid_Move();
                }
                return null;
            }
            return null;
        }

        protected override string GetResponseSafe()
        {
            if (this._subcommand == null)
            {
                return this.GetResponse_BAD("Arguments invalid.");
            }
            return this._subcommand.GetResponse();
        }

        private void setupSubcommand()
        {
            this._subcommand.Session = base.Session;
            this._subcommand.Tag = base.Tag;
        }
    }
}

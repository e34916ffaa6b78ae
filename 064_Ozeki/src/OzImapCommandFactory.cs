/*
 * Turns an IMAP command name and the session's current state into a command object, matching the
 * name case-insensitively against the commands allowed in that state. CreateCommand tries the
 * state's own set first, then the commands valid in any state. When nothing matches it returns an
 * OzImapCommand_Bad, so callers always get a non-null command.
 */
using System;

namespace Ozeki
{
	/// <summary>Generates IMAP command objects with the given command name.</summary>
	class OzImapCommandFactory
	{
		public static OzImapCommand CreateCommand(string commandName, OzImapStateType imapState)
		{
			OzImapCommand cmd;
			// Upper-casing once lets every lookup below compare against upper-case literals, so
			// "fetch" and "FETCH" resolve alike; a null name throws here.
			string commandNameUc = commandName.ToUpperInvariant();
			switch(imapState)
			{
				// Selected state also allows every Authenticated-state command, so SELECT with a
				// folder already open still resolves; a name found in neither set falls through to
				// the any-state set.
				case OzImapStateType.Selected:
					cmd = createSelectedStateCmd(commandNameUc);
					if (cmd != null)
					{
						return cmd;
					}
					cmd = createAuthenticatedStateCmd(commandNameUc);
					if (cmd != null)
					{
						return cmd;
					}
					break;
				case OzImapStateType.Authenticated:
					cmd = createAuthenticatedStateCmd(commandNameUc);
					if (cmd != null)
					{
						return cmd;
					}
					break;
				// States not listed here reach only the any-state lookup below. A name valid only
				// in another state yields Bad: LOGIN while Selected passes through the selected,
				// authenticated and any-state lookups without a match.
				case OzImapStateType.NotAuthenticated:
					cmd = createNotAuthenticatedStateCmd(commandNameUc);
					if (cmd != null)
					{
						return cmd;
					}
					break;
			}
			cmd = createAnyStateCmd(commandNameUc);
			if (cmd != null)
			{
				return cmd;
			}
			// Reached for unknown names and for names not permitted in the current state.
			cmd = new OzImapCommand_Bad();
			return cmd;
		}
			
		static OzImapCommand createAnyStateCmd(string commandNameUc)
		{
			switch (commandNameUc)
			{
				case "CAPABILITY":
					return new OzImapCommand_Capability();
				case "NOOP":
					return new OzImapCommand_Noop();
				case "LOGOUT":
					return new OzImapCommand_Logout();
				case "ID":
					return new OzImapCommand_ID();
				default:
					return null;
			}
		}
		
		static OzImapCommand createNotAuthenticatedStateCmd(string commandNameUc)
		{
			switch (commandNameUc)
			{
				case "AUTHENTICATE":
					return new OzImapCommand_Authenticate();
				case "LOGIN":
					return new OzImapCommand_Login();
				default:
					return null;
			}
		}

		static OzImapCommand createAuthenticatedStateCmd(string commandNameUc)
		{
			switch (commandNameUc)
			{
				case "SELECT":
					return new OzImapCommand_Select();
				case "CREATE":
					return new OzImapCommand_Create();
				case "DELETE":
					return new OzImapCommand_Delete();
				case "RENAME":
					return new OzImapCommand_Rename();
				case "SUBSCRIBE":
					return new OzImapCommand_Subscribe();
				case "UNSUBSCRIBE":
					return new OzImapCommand_Unsubscribe();
				case "LIST":
					return new OzImapCommand_List();
				case "LSUB":
					return new OzImapCommand_Lsub();
				case "STATUS":
					return new OzImapCommand_Status();
				case "APPEND":
					return new OzImapCommand_Append();
				case "NAMESPACE":
					return new OzImapCommand_Namespace();
				case "IDLE":
					return new OzImapCommand_Idle();
				default:
					return null;
			}
		}
		
		static OzImapCommand createSelectedStateCmd(string commandNameUc)
		{
			switch (commandNameUc)
			{
				case "CHECK":
					return new OzImapCommand_Check();
				case "CLOSE":
					return new OzImapCommand_Close();
				case "EXPUNGE":
					return new OzImapCommand_Expunge();
				case "SEARCH":
					return new OzImapCommand_Search();
				case "FETCH":
					return new OzImapCommand_Fetch();
				case "STORE":
					return new OzImapCommand_Store();
				case "COPY":
					return new OzImapCommand_Copy();
				case "MOVE":
					return new OzImapCommand_Move();
				case "UID":
					return new OzImapCommand_Uid();
				case "UNSELECT":
					return new OzImapCommand_Unselect();
				default:
					return null;
			}
		}
	}
}

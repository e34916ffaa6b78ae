/*
 * Handles an IMAP SEARCH command. The raw argument string is stored first, then lexed into tokens,
 * parsed into an expression tree and evaluated against the session's mailbox. Each matching
 * message's "Imap_Position" tag goes into one untagged SEARCH line, followed by a tagged OK. Empty
 * arguments give BAD, and a failure in lexing, parsing or evaluating gives NO, so GetResponseSafe
 * depends on AppendCommandParams having run first.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
	internal class OzImapCommand_Search : OzImapCommand
	{
		private string _commandParams;

		public override void AppendCommandParams(string commandParams)
		{
			_commandParams = commandParams;
		}

		protected override string GetResponseSafe()
		{
			if (string.IsNullOrEmpty(_commandParams))
			{
				return GetResponse_BAD($"Arguments invalid.");
			}
			var tokens = null as System.Collections.Generic.List<OzSearchToken>;
			if (!OzSearchToken.TryLex(_commandParams, out tokens))
			{
				return GetResponse_NO($"Error occured while lexing.");
			}
			var root = null as IOzSearchElement;
			if (!OzSearchOperationParser.TryParse(tokens.ToArray(), out root))
			{
				return GetResponse_NO($"Error occured while parsing.");
			}
			var result = null as OzMessageDeliveryTask[];
			if (!root.TryEvaluate(Session, out result))
			{
				return GetResponse_NO($"Error occured while evaluating expression.");
			}
			return getResponse(result);
		}

		private string getResponse(OzMessageDeliveryTask[] result)
		{
			var positions = GetMessageIds(result);
			var sb = new StringBuilder();
			// TrimEnd drops the trailing space left when nothing matches, so an empty result is
			// sent as "* SEARCH".
			sb.Append(($"* SEARCH {positions}").TrimEnd() + "\r\n");
			sb.Append($"{Tag} OK {GetCommandName()} completed.\r\n");
			return sb.ToString();
		}

		protected virtual string GetMessageIds(OzMessageDeliveryTask[] tasks)
		{
			var imapIds = tasks
				.Select(x => x.Message.Tags.GetTag("Imap_Position"))
				.ToArray();
			return string.Join(" ", imapIds);
		}

		protected virtual string GetCommandName()
		{
			return "Search";
		}
	}
}

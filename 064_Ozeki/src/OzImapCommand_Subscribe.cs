/*
 * Marks a folder as subscribed by tagging its queue.
 */
namespace Ozeki
{
	/// <summary>Stores the parameters and returns the response of the SUBSCRIBE IMAP command.</summary>
	class OzImapCommand_Subscribe : OzImapCommand
	{
		public const string TAG_SUBSCRIBE = "Imap_Subscribe";
		
		public override void AppendCommandParams(string commandParams)
		{
			// Quotes are stripped before the IMAP name is mapped to its queue key.
			string qKey = OzImapFolderNameMatch.ConvertToSystemQKey(CyneTraStrings.GetWithoutSurroundingQuotes(commandParams), Session);
			// Lookup or update failures are swallowed, so the reply is always OK.
			try
			{
				var qm = Session.C.Msg.Qm;
				var q = qm[qKey];
				q.Tags.AddTag(TAG_SUBSCRIBE, "true");
				qm.UpdateItem(q);
			}
			catch {}
		}

		public override string GetResponseSingleLine()
		{
			return "OK Subscribe completed.";
		}
	}
}

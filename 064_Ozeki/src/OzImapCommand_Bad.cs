namespace Ozeki
{
	/// <summary>Stores the parameters and returns the response of an invalid IMAP command.</summary>
	internal class OzImapCommand_Bad : OzImapCommand
	{
		/// <summary>
		/// Sent for any command name the factory does not recognise in the current state.
		/// </summary>
		public override string GetResponseSingleLine()
		{
			return "BAD Error in IMAP command received by server.";
		}
	}
}

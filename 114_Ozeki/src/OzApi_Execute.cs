namespace Ozeki
{
	/// <summary>
	/// Executes a command with a known context
	/// </summary>
	public class OzApi_Execute
	{
		/// <summary>
		/// Derived executors override this to act before or after the command runs.
		/// </summary>
		public virtual OzApi_CommandResult Execute(OzApi_Command command, OzApi_Context r)
		{
			return command.Execute(r);
		}
	}
}

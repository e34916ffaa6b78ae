/*
 * Runs API commands by delegating to the command itself. The provider subclass is a lazily created
 * singleton. After a command runs in an HTTP context, it overwrites the request's responseformat
 * parameter with application/json.
 */
namespace Ozeki
{
	public class OzApi_Execute
	{
		public virtual OzApi_CommandResult Execute(OzApi_Command command, OzApi_Context r)
		{
			return command.Execute(r);
		}
	}

	public class OzApi_ExecuteProvider : OzApi_Execute
	{
		private static readonly object _sync = new object();
		private static OzApi_ExecuteProvider _instance;

		public override OzApi_CommandResult Execute(OzApi_Command command, OzApi_Context r)
		{
			// The command runs before the parameter is overwritten, so it still sees the caller's
			// own responseformat value.
			OzApi_CommandResult commandResult = base.Execute(command, r);
			OzApi_Context_HttpRequest context = r as OzApi_Context_HttpRequest;
			if (context != null)
			{
				AddResponseFormat(context, "application/json");
			}
			return commandResult;
		}

		private static void AddResponseFormat(OzApi_Context_HttpRequest httpRequestContext, string responseFormat)
		{
			// Removing before adding replaces any value the client sent, so only one
			// responseformat entry remains.
			httpRequestContext.Request.RequestParamList.Remove("responseformat");
			httpRequestContext.Request.RequestParamList.Add("responseformat", responseFormat);
		}

		public static OzApi_ExecuteProvider Instance
		{
			get
			{
				// Double-checked locking: the fast path skips the lock once the instance exists,
				// and the check inside the lock stops two threads from both creating one.
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}
					_instance = new OzApi_ExecuteProvider();
					return _instance;
				}
			}
		}

		private OzApi_ExecuteProvider()
		{
		}
	}
}

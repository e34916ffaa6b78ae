/*
 * Registers two debug log codes with a bare "{0}" template; a static flag makes repeat calls do
 * nothing.
 */
using Ozeki;

namespace Ozeki.Common
{
	public static class GeneralLogCodesSource
	{
		private static bool registered = false;
		public static void RegisterLogCodes()
		{
			if (registered) return;
			LogManager.RegisterLogMessage(LogLevel.Debug, 0, "{0}");
      LogManager.RegisterLogMessage(LogLevel.Debug, 2, "{0}");
			registered = true;
		}
	}
}

/*
 * Registers log codes for a video capture device's lifecycle, from creation and initialization
 * through start, stop and disposal, plus a bare "{0}" debug code. A static flag makes calls after
 * a completed one do nothing; it is set last, so a throw during registration makes a later call
 * run every registration again.
 */
using Ozeki;

namespace Ozeki.Media
{
	public static class VideoLogSource
	{
		private static bool registered = false;
		public static void RegisterLogCodes()
		{
			if (registered) return;
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53010, "{0}");
			Common.LogManager.RegisterLogMessage(LogLevel.Info, 53000, "Created. ID:{0}, Name:{1}");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53001, "Initializing");
			Common.LogManager.RegisterLogMessage(LogLevel.Error, 53002, "Cannot initialize video capturing device. {0}");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53003, "Initialized");
			Common.LogManager.RegisterLogMessage(LogLevel.Info, 53004, "State changed to {0}");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53006, "Disposing device");
			Common.LogManager.RegisterLogMessage(LogLevel.Info, 53005, "Device disposed");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53007, "Starting device. Started:{0}");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53008, "Stopping device");
			Common.LogManager.RegisterLogMessage(LogLevel.Debug, 53009, "Releasing COM objects");
			registered = true;
		}
	}
}

// Stand-in for the absent media SDK: the logging contracts the media code writes through.
namespace Ozeki.Common
{
    public enum LogType { Message, HardwareInfo }

    public interface ILog
    {
        string Name { get; }
        void Log(Ozeki.LogLevel level, int code, string message);
    }

    public interface ILogger
    {
        void Append(LogEvent logEvent);
    }
}

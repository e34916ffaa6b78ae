/*
 * Passes each Log call to the shared logging pipeline with its level, code, message and this
 * logger's fixed name.
 */
namespace Ozeki.Common
{
    internal class LogImpl : ILog
    {
        public LogImpl(string loggerName)
        {
            this.Name = loggerName;
        }

        public string Name { get; private set; }

        public void  Log(Ozeki.LogLevel level, int code, string message)
        {
	        LoggerEx.LogMessage(level, Name, code, message);
        }
    }
}

/*
 * Implements ICallLogger by ignoring every log event it receives.
 */
namespace Ozeki.VoIP
{
    class DebugLogger : ICallLogger
    {
        public void LogWrite(LogEventArgs args)
        {
        }
    }
}

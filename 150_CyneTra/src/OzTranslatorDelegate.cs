/*
 * Declares callback signatures for log lines, thread-module error messages and translator error
 * events.
 */
namespace CyneTra
{
    public delegate void OnLogWriteType(string msg);
    public delegate void OnThreadModuleException(string errorMessage);

    public delegate void OnErrorType(object o, OzTranslatorErrorEventArgs e);
}

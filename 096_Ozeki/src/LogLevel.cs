/*
 * Ranks log severity from Debug (0) up to Error (3), so numeric comparison follows severity.
 */
namespace Ozeki
{
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}

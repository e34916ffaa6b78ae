/*
 * Creates the shared "AI" log source on first use and registers a file consumer writing to
 * Logs/AI.txt, so every later caller gets that same source.
 */
namespace Ozeki
{
    /// <summary>
    /// The log shared by the AI parts (Logs/AI.txt).
    /// </summary>
    public static class OzAILogger
    {
        private static OzLogSource _logSource;
        private static readonly object _sync = new object();

        public static OzLogSource LogSourceGy
        {
            get
            {
                if (_logSource != null)
                    return _logSource;
                lock (_sync)
                {
                    // Checked again under the lock so that two threads passing the first check
                    // together create and register the source only once.
                    if (_logSource == null)
                    {
                        var source = OzLogSource.Create("AI");
                        OzSystemLogger.RegisterLogConsumer(source, new OzLogConsumerFile(new OzLogConsumerFileConfig(System.IO.Path.Combine("Logs", "AI.txt"))));
                        _logSource = source;
                    }
                }
                return _logSource;
            }
        }
    }
}

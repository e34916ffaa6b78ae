using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The events page: the system log, and one tab for each log source that a part has
    /// registered here (by name), e.g. the web server's request log.
    /// </summary>
    [OzA_NiceTypeName("Events")]
    public class Page_SystemEvents : OzGPC_TabControl
    {
        private static readonly ConcurrentDictionary<string, OzLogSource> _logSources =
            new ConcurrentDictionary<string, OzLogSource>();

        /// <summary>
        /// Shows the log source on the events page under the name; a later registration of the
        /// same name replaces the source.
        /// </summary>
        public static void RegisterLogSource(string name, OzLogSource logSource)
        {
            if (string.IsNullOrEmpty(name) || logSource == null)
                return;

            _logSources[name] = logSource;
        }

        public Page_SystemEvents()
        {
            // A viewer without a source shows the system log.
            this.AddTab("System", new OzGPC_LogviewerFast(null));

            foreach (var source in _logSources.OrderBy(s => s.Key))
            {
                this.AddTab(source.Key, new OzGPC_LogviewerFast(source.Value));
            }
        }
    }
}

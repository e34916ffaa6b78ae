using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// A named source of log messages. Create returns the registered source of the name, so every
    /// part that asks for the same name logs through the same object (and reaches the same consumers).
    /// </summary>
    [Serializable]
    public class OzLogSource
    {
        private static readonly ConcurrentDictionary<string, OzLogSource> _sources =
            new ConcurrentDictionary<string, OzLogSource>();

        public string Name { get; private set; }

        private OzLogSource(string name)
        {
            Name = name;
        }

        public static OzLogSource Create(string name)
        {
            return _sources.GetOrAdd(name ?? string.Empty, n => new OzLogSource(n));
        }

        /// <summary>
        /// Forgets the source; a later Create of the same name gives a new object.
        /// </summary>
        public static void Unregister(OzLogSource logSource)
        {
            if (logSource == null)
                return;

            _sources.TryRemove(new System.Collections.Generic.KeyValuePair<string, OzLogSource>(logSource.Name, logSource));
        }

        public void Log(LogLevel logLevel, string message)
        {
            OzLogger.Log(this, logLevel, message);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

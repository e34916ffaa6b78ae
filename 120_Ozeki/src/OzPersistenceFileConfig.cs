/*
 * Configuration for file-based persistence. It adds two switches, both off by default, and names
 * OzPersistenceFile<T> as the persistence type; both constructors pass their arguments to the base
 * configuration.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzPersistenceFileConfig : OzPersistenceConfig
    {
        public bool AllowDelayedWrite = false;
        public bool NewDirectoryForEachRecord = false;

        public override Type PersistenceType<T>()
        {
            return typeof(OzPersistenceFile<T>);
        }

        /// <summary>
        /// Shorthand for the directory-and-prefix constructor.
        /// </summary>
        public static OzPersistenceFileConfig Create(string dir, string prefix)
        {
            return new OzPersistenceFileConfig(dir, prefix);
        }

        public OzPersistenceFileConfig(Type type) : base(type)
        {
        }

        public OzPersistenceFileConfig(string dir, string prefix) : base(dir, prefix)
        {
        }

    }

}

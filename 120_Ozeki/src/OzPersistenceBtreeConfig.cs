/*
 * Configuration that names OzPersistenceBtree<T> as the persistence type and passes its
 * constructor arguments unchanged to the file configuration.
 */
using System;

namespace Ozeki
{
    public class OzPersistenceBtreeConfig : OzPersistenceFileConfig
    {
        public OzPersistenceBtreeConfig(Type type) : base(type)
        { }
        public OzPersistenceBtreeConfig(string dir, string prefix) : base(dir, prefix)
        { }
        public override Type PersistenceType<T>()
        {
            return typeof(OzPersistenceBtree<T>);
        }
    }
}

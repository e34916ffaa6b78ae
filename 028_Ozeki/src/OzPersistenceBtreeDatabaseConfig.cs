/*
 * Persistence settings for the B-tree database type. They carry the serializer and deserializer
 * delegates and name OzPersistenceBtreeDatabase<T> as the implementation for a record type T.
 */
using System;

namespace Ozeki
{
    public class OzPersistenceBtreeDatabaseConfig : OzPersistenceConfig
    {
        public Func<object, byte[]> Serialize;
        public Func<byte[], object> Deserialize;

        public OzPersistenceBtreeDatabaseConfig(Type type)
            : base(type)
        {
        }

        public OzPersistenceBtreeDatabaseConfig(string dir, string prefix)
            : base(dir, prefix)
        {
        }

        public override Type PersistenceType<T>()
        {
            return typeof(OzPersistenceBtreeDatabase<T>);
        }
    }
}

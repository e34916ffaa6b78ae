/*
 * Caches one OzSQLTableInfo per type, so each description is built by OzSQLTableInfo.Create only
 * once.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzSQLEntityDescription
    {
        private static Dictionary<Type, OzSQLTableInfo> _descriptions = new Dictionary<Type, OzSQLTableInfo>();

        public static OzSQLTableInfo Create(Type T)
        {
            // The cache is checked first without the lock, then checked again under the lock
            // before building, so that concurrent first callers do not add the same type twice.
            if (_descriptions.ContainsKey(T))
                return _descriptions[T];

            lock (_descriptions)
            {
                if (_descriptions.ContainsKey(T))
                    return _descriptions[T];

                OzSQLTableInfo info = OzSQLTableInfo.Create(T);
                _descriptions.Add(T, info);
                return info;
            }

        }
    }
}

/*
 * Pairs a type with its table mapping; the constructor stores both as given, without checks.
 */
using System;

namespace Ozeki
{
    public class OzSQLTableInfoContainer
    {
        public Type Type { get; set; }
        public OzSQLTableInfo Info { get; set; }
        
        public OzSQLTableInfoContainer(Type type, OzSQLTableInfo info)
        {
            Type = type;
            Info = info;
        }
    }
} // Ozeki

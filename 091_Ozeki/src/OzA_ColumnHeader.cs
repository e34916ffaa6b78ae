/*
 * Attribute holding an optional Type, which ToString reports by its short name.
 */
using System;

namespace Ozeki
{
    [Serializable]
    public class OzA_ColumnHeader : Attribute
    {
        public Type Type
        {
            get;
            set;
        }

        public OzA_ColumnHeader()
        {
            Type = null;
        }

        public OzA_ColumnHeader(Type type)
        {
            Type = type;
        }

        public override string ToString()
        {
            // Requires Type to be set; the parameterless constructor leaves it null.
            return Type.Name;
        }
    }
}

/*
 * Attribute holding a sort direction and an index, Ascending and zero by default.
 */
using System.Text;
using System;

namespace Ozeki
{
    [Serializable]
    public class OzA_Order : Attribute
    {
        public OzOrderDirection Direction { get; set; }
        public int Index { get; set; }

        public OzA_Order()
        {
            Direction = OzOrderDirection.Ascending;
            Index = 0;
        }

        /// <summary>
        /// Produces text such as "Dir:Ascending Index: 0".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Dir:").Append(Direction).Append(" Index: ").Append(Index);
            return sb.ToString();
        }
    }
}

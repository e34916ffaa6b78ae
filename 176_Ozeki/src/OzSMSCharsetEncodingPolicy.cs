using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Represents the character set encoding policy.
    /// </summary>
    public class OzSMSCharsetEncodingPolicy
    {
        /// <summary>
        /// Encoding policy enumeration
        /// </summary>
        public enum Name : int
        {
            /// <summary>
            /// Numeric values are part of the contract, so reordering members changes stored
            /// policies.
            /// </summary>
            [OzA_NiceTypeName("Undefined")]
            Undefined = 0,
            [OzA_NiceTypeName("Best match")]
            BestMatch = 1,
            [OzA_NiceTypeName("Transformable")]
            Transformable = 2,
            [OzA_NiceTypeName("Enforce")]
            Enforce = 3
        }
    }
}

using Ozeki.Common;

namespace Ozeki.PBX
{
    /// <summary>
    /// Performs validation against a extension number type.
    /// </summary>
    public class OzValidator_ExtensionPhoneNumber : OzValidator_NonNegativeInt
    {
        /// <summary>
        /// Gets the long description of the validator.
        /// </summary>
        /// <value>The long description of the validator.</value>
        public override string LongDescription
        {
            get { return "Phone number must be non-negative"; }
        }

        /// <summary>
        /// Gets the short description of the validator.
        /// </summary>
        /// <value>The short description of the validator.</value>
        public override string ShortDescription
        {
            get { return "Invalid phone number"; }
        }
    }
}

using System.Net.Mail;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Represents an e-mail address (an e-mail account)
    /// </summary>
    public class OzEmailAddress
    {
        /// <summary>
        /// The email address. Its a string but please make it email-address-like, otherwise its going to be useless.
        /// </summary>
        public string Address;
        /// <summary>
        /// The name displayed on the sender or recipient fields. You may write anything you want here
        /// </summary>
        public string DisplayName;
        /// <summary>
        /// Specifies the encoding used when the DisplayName contains non-ASCII characters
        /// </summary>
        public Encoding DisplayNameEncoding;
        /// <summary>
        /// Initializes an e-mail address with the specified address
        /// </summary>
        /// <param name="address">The specified address</param>
        public OzEmailAddress(string address)
        {
            Address = address;
        }
        /// <summary>
        /// Initializes an e-mail address with the specified address and display name
        /// </summary>
        /// <param name="address">The specified address</param>
        /// <param name="displayName">The display name</param>
        public OzEmailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }
        /// <summary>
        /// Initializes an e-mail address with the specified address, display name and display name encoding
        /// </summary>
        /// <param name="address">The specified address</param>
        /// <param name="displayName">The display name</param>
        /// <param name="displayNameEncoding">As the display name may contain characters beyond the ASCII character set, an encoding needs to be defined. This is supported by this parameter.</param>
        public OzEmailAddress(string address, string displayName, Encoding displayNameEncoding)
        {
            Address = address;
            DisplayName = displayName;
            DisplayNameEncoding = displayNameEncoding;
        }

    }
}

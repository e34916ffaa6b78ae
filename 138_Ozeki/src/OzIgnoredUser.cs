/*
 * Describes a sender whose messages are to be ignored, identified by a phone number, an IP
 * address, or both. The IP address is shown to forms and lists as a string but is kept as an
 * OzIpAddress in IgnoredIP, so the string property converts in both directions. Equality compares
 * phone numbers first and falls back to the parsed IP values.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Ignored user"), DataContract(Name = "OzIgnoredUser", Namespace = "Ozeki"), OzA_FormHeader(DescriptionLabel = "Here you can add telephone numbers or IP addresses to ignore messages from a user.")]
    public class OzIgnoredUser : OzManagedItemWithName, IEquatable<OzIgnoredUser>
    {
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor)), OzA_List("PhoneNumber", Type = typeof(OzGPC_Label_PhoneNumber)), OzA_Form("PhoneNumber", Type = typeof(OzGPC_PhoneNumberEditor), Label = "Phone number", GroupBox = "Ignore", TabPage = "General")]
        public string PhoneNumber { get; set; }

        [OzA_List("IP address"), OzA_Form("IpAddress", Label = "IP address", GroupBox = "Ignore", TabPage = "General")]
        public string IpAddress
        {
            get
            {
                // Returns an empty string instead of null while no IP has been assigned.
                if (IgnoredIP != null)
                {
                    return IgnoredIP.ToString();
                }
                return String.Empty;
            }
            set
            {
                // Each assignment parses the text into a new OzIpAddress that replaces IgnoredIP,
                // so the string property and the field stay in step.
                IgnoredIP = new OzIpAddress(value);
            }
        }

        public OzIpAddress IgnoredIP;

        public override bool Equals(object obj)
        {
            // The as cast turns an argument of any other type into null, which the typed overload
            // treats as not equal.
            return this.Equals(obj as OzIgnoredUser);
        }

        /// <summary>
        /// When both users have a phone number, only the numbers decide, so equal numbers with
        /// different IPs still match. Otherwise both IgnoredIP objects and their IP values must be
        /// set and equal. For example, a user with a phone number compared with one without is
        /// judged by IP alone.
        /// </summary>
        public bool Equals(OzIgnoredUser other)
        {
            // If parameter is null, return false.
            if ((object)other != null)
            {
                // Check if phone number is null
                if (PhoneNumber != null && other.PhoneNumber != null)
                {
                    // Equals if phone numbers are equals
                    if (this.PhoneNumber != null)
                    {
                        return PhoneNumber.Equals(other.PhoneNumber);
                    }
                }
                // check if IP is not null
                else if (this.IgnoredIP != null && other.IgnoredIP != null)
                {
                    // Check if IP address is null
                    if (IgnoredIP.IP != null && other.IgnoredIP.IP != null)
                    {
                        // Equals if IPs are equals
                        return IgnoredIP.IP.Equals(other.IgnoredIP.IP);
                    }
                }
            }
            // Not equal
            return false;
        }
    }
}

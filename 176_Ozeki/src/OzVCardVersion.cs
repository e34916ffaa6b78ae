/*
 * Renders the VERSION line from the item's Version; the business card creates this item through
 * the factory after ChangeVersion sets the factory's version.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardVersion", Namespace = "Ozeki")]
    public class OzVCardVersion : OzVCardItem
    {

        /// <summary>
        /// create GetValue method
        /// </summary>
        /// <returns>vCard data</returns>
        public override string GetValue()
        {
            switch (this.Version)
            {
                case OzVCardItem.VCardVersion.x2_1:
                    return "VERSION:2.1\r\n";
                case OzVCardItem.VCardVersion.x3_0:
                    return "VERSION:3.0\r\n";
                case OzVCardItem.VCardVersion.x4_0:
                    return "VERSION:4.0\r\n";
                // Any byte value outside the three named versions gives no VERSION line.
                default:
                    return string.Empty;
            }
        }
    }

}

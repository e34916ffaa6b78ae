/*
 * Defines a byte-backed Min/Max enum marked for data-contract and XML serialization, and an
 * extended enum that adds Both and None. FromExtended narrows the extended form: it maps Max to
 * Max and every other value, including Both and None, to Min.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    [DataContract(Name = "XLimit", Namespace = "Ozeki")]
    public class XLimit
    {
        [DataContract(Name = "XLimitName", Namespace = "Ozeki")]
        [XmlType("XLimitName", Namespace = "Ozeki")]
        public enum Name : byte
        {
            [OzA_NiceTypeName("Min")]
            [EnumMember]
            Min,
            [OzA_NiceTypeName("Max")]
            [EnumMember]
            Max
        }

        public static XLimit.Name FromExtended(XLimitExtentended.Name val)
        {
            if (val == XLimitExtentended.Name.Max)
            {
                return XLimit.Name.Max;
            }

            return XLimit.Name.Min;
        }
    }

    public class XLimitExtentended : XLimit
    {
        public new enum Name
        {
            Min,
            Max,
            Both,
            None
        }
    }
}

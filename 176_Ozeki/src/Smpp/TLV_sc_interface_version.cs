/*
 * An interface-version field whose TlvID marks it as ScInterfaceVersion.
 */
namespace Ozeki.Smpp
{
    public class TLV_sc_interface_version : OzSmpp_InterfaceVersion
    {
        public OzSmpp_PDUFieldTlvType.TypeName TlvID = OzSmpp_PDUFieldTlvType.TypeName.ScInterfaceVersion;

        public TLV_sc_interface_version()
        {
        }

        /// <summary>
        /// Only bytes[0] is passed to the base, and an empty array throws IndexOutOfRangeException.
        /// </summary>
        public TLV_sc_interface_version(byte[] bytes)
            : base(bytes[0])
        {
        }
    }
}

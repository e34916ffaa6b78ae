/*
 * Bind request body of seven fields, filled from an OzConf_P_SmppClient. Username becomes the
 * system ID and Password is copied. The system type, address range, TON, NPI and interface version
 * come from its SMPP_Bind. The receiver, transceiver and transmitter bind bodies derive from this
 * class.
 */
namespace Ozeki.Smpp
{
    /// <summary>
    /// Represents bind request.
    /// </summary>
    public class PDUBody_BIND : OzSmpp_PDUSegment
    {
        public OzSmpp_SystemId SystemId { get; set; }
        public OzSmpp_Password Password { get; set; }
        public OzSmpp_SystemType SystemType { get; set; }
        public OzSmpp_InterfaceVersion InterfaceVersion { get; set; }
        public OzSmpp_TON TonField { get; set; }
        public OzSmpp_NPI NpiField { get; set; }
        public OzSmpp_AddressRange AddressRange { get; set; }

        #region Constructors

        /// <summary>
        /// Creates no fields, so every property stays null. The derived bind bodies chain to this
        /// constructor from their own parameterless ones.
        /// </summary>
        public PDUBody_BIND()
        {
        }

        public PDUBody_BIND(OzConf_P_SmppClient config)
        {
            // The fields must be created and registered before the values below are written into
            // them, or the assignments hit null properties.
            CreateFields();
            AddFields();
            SystemId.Value = config.Username;
            SystemType.Value = config.SMPP_Bind.SystemType;
            Password.Value = config.Password;
            AddressRange.Value = config.SMPP_Bind.AddressRange;
            NpiField.EValue = config.SMPP_Bind.Npi;
            TonField.EValue = config.SMPP_Bind.Ton;
            InterfaceVersion.EValue = config.SMPP_Bind.InterfaceVersion;
        }

        public PDUBody_BIND(byte[] bodyBytes)
            : base(bodyBytes)
        {
        }

        #endregion

        #region Fields

        public override void CreateFields()
        {
            SystemId = new OzSmpp_SystemId();
            Password = new OzSmpp_Password();
            SystemType = new OzSmpp_SystemType();
            InterfaceVersion = new OzSmpp_InterfaceVersion();
            TonField = new OzSmpp_TON();
            NpiField = new OzSmpp_NPI();
            AddressRange = new OzSmpp_AddressRange();
        }

        public override void AddFields()
        {
            Fields.Add(SystemId);
            Fields.Add(Password);
            Fields.Add(SystemType);
            Fields.Add(InterfaceVersion);
            Fields.Add(TonField);
            Fields.Add(NpiField);
            Fields.Add(AddressRange);
        }

        #endregion

        public override byte[] Encode()
        {
            return base.Encode();
        }
    }
}

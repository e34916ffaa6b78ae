/*
 * Holds the settings of an SMPP client connection: login credentials, bind parameters, encoding
 * sub-settings, the delivery report request, speed limits and the sender TON/NPI. Values are
 * filled in by InitLoadedOrCreated. A freshly created object gets defaults. Every object, created
 * or loaded, gets keep-alive switched on, a window size of 1 if it was 0, and a throttling object
 * if none exists. PDUBody_BIND reads Username, Password and SMPP_Bind from this object to build
 * the bind request.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Libs.Rest;
using Ozeki.Libs.Rest.Forms;
using Ozeki.Common;

namespace Ozeki.Smpp
{
  /// <summary>
  /// OzSmppAPI object as a smpp client plugin.
  /// </summary>
  [DataContract(Name = "OzConf_SmppClient", Namespace = "Ozeki.Smpp")]
  public class OzConf_P_SmppClient : OzConf_P_SMSNetworkClient
  {
    /// <summary>
    /// Backed by a byte. InitLoadedOrCreated never sets it, so a new object starts with
    /// DetermineTONNPIAutomatically, the first member.
    /// </summary>
    public enum SenderAddressPolicyOption : byte
    {
      [OzA_NiceTypeName("Determine TON/NPI automatically")]
      DetermineTONNPIAutomatically,

      [OzA_NiceTypeName("Use the above TON/NPI settings")]
      UseConfiguredTONNPI,
    }

    /// <summary>
    /// A plain field with no DataMember, so the data contract does not store it, and nothing in
    /// this class assigns it.
    /// </summary>
    public OzConf_SmppClientCharset Charset;

    #region SMSC CRILENTIAL
    /// <summary>
    /// Sent as the system ID of the bind request (see PDUBody_BIND) and shown in Name.
    /// </summary>
    [DataMember]
    [OzA_Form("Username", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Username" },
        Label = "Username", TabPage = "General", After = "(System ID)", GroupBox = "Connect to server")]
    public string Username { get; set; }
    /// <summary>
    /// Copied as it is into the Password field of the bind request.
    /// </summary>
    [DataMember]
    [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), InitParameters = new object[] { "Password" },
        Label = "Password", TabPage = "General", GroupBox = "Connect to server", Below = "(To use SSL/TLS click on the Advanced tab)")]
    [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))]
    public string Password { get; set; }

    /// <summary>
    /// Stored, but it has no form attribute, so the settings form does not show it. A new object
    /// gets an empty string.
    /// </summary>
    [DataMember]
    public string PhoneNumber { get; set; }

    #endregion

    #region Advanced settings
    /// <summary>
    /// Supplies the system type, address range, TON, NPI and interface version for the bind
    /// request. PDUBody_BIND dereferences it, so it must be non-null by then. In this class only
    /// the Created path assigns it.
    /// </summary>
    [DataMember]
    [OzA_Form("Bind", GroupBox = "Bind", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_SmppBind SMPP_Bind { get; set; }
    [DataMember]
    [OzA_Form("DCS", GroupBox = "DCS", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_DCS DCS { get; set; }

    [DataMember]
    [OzA_Form("ESM", GroupBox = "ESM", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_ESM ESM { get; set; }
    
    [DataMember]
    [OzA_Form("PriorityFlag", GroupBox = "Priority flag", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_SmppPriorityFlag PriorityFlag { get; set; }

    [DataMember]
    [OzA_Form("DeliverReportRequest", GroupBox = "Delivery reports", Description = "A delivery report is a message returned to your system confirming, that the recipient has received the message.",
            Label = "", LabelPosition = OzA.LabelPosition.After, After = "Request delivery report", Type = typeof(OzGPC_CheckBox), GroupBoxHidden = true, TabPage = "SMS")]
    public bool DeliveryReportRequest { get; set; }

    [DataMember]
    [OzA_Form("UD", GroupBox = "User data", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_UD UD { get; set; }

    /// <summary>
    /// If loaded data lacks this member, InitLoadedOrCreated puts in a fresh OzConf_P_Throttling,
    /// so it is non-null after initialization.
    /// </summary>
    [DataMember]
    [OzA_Form("ThrottlingConfig", GroupBox = "Speed")]
    public OzConf_P_Throttling ThrottlingConfig { get; set; }//Speed

    /// <summary>
    /// Created objects start at 10, and a stored 0 is raised to 1 during initialization.
    /// </summary>
    [DataMember]
    [OzA_Form("WindowSize", GroupBox = "Speed", Description = "The window size determines how many messages are sent to the service provider before receiving a submit response.",
        Label = "Windows size", Popup = "In most cases this should be set to 1. For very high performance systems (100 MPS or above) increase this size. The recommended maximum is 20.",
        Type = typeof(OzGPC_NumberPickerInt), Order = 1020, GroupBoxHidden = true, TabPage = "Advanced")]
    public int WindowSize { get; set; }//Speed
    #endregion

    #region Settings visible to the user
    [DataMember]
    public override bool CanLogCommunication { get; set; }
    [DataMember]
    public bool CanLogMessages { get; set; }
    #endregion

    #region SMS A parts (TON,NPI)
    /// <summary>
    /// IsRequired=false lets stored data that lacks this member still load. Created objects get
    /// International here and ISDN for SenderNpi.
    /// </summary>
    [DataMember(IsRequired=false)]
    [OzA_Form("Ton", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_TON.TonName>),
        Label = "TON", GroupBox = "Sender ID", TabPage = "SMS", GroupBoxHidden = true,
        Popup = "The Type of Number (TON) setting is used to tell both your EMSE the format of the addressing (bind addressing) that will be processed for inbound messages as well as tell the Aerialink network (source and destination addressing) how it should be processed for submits. There are three separate pairs of TON and NPI values; receiving addressing, source addressing, and destination addressing. These definitions are derived from the ETSI GSM 03.40 specification, which defines the SMS protocol.")]
    public OzSMSA_TON.TonName SenderTon { get; set; }
    [DataMember(IsRequired=false)]
    [OzA_Form("Npi", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_NPI.NpiName>),
        Label = "NPI", GroupBox = "Sender ID", TabPage = "SMS",
        Popup = "The Numbering Plan Identification setting is used to tell both your EMSE the numbering plan associated with your messaging.")]
    public OzSMSA_NPI.NpiName SenderNpi { get; set; }

    [DataMember(IsRequired = false)]
    [OzA_Form("SenderAddressPolicy", Type = typeof(OzGPC_ComboBox_Enum<SenderAddressPolicyOption>), Label = "Policy",
        GroupBox = "Sender ID", TabPage = "SMS", CSSStyle = "width:100%")]
    public SenderAddressPolicyOption SenderAddressPolicy { get; set; }

    #endregion

    #region Initialization

    private void initParameters()
    {

    }

    /// <summary>
    /// Passes "SMPP client" to the base. Defaults are not set here but in InitLoadedOrCreated.
    /// </summary>
    public OzConf_P_SmppClient()
      : base("SMPP client")
    {

    }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
      base.InitLoadedOrCreated(createAction);

      // Defaults apply only to a newly created object. A loaded object keeps its stored values for
      // these members.
      if (createAction == OzCreateAction.Created)
      {
        DeliveryReportRequest = true;
        Username = string.Empty;
        Password = string.Empty;
        PhoneNumber = string.Empty;
        WindowSize = 10;
        SMPP_Bind = new OzConf_SmppBind();
        SenderTon = OzSMSA_TON.TonName.International;
        SenderNpi = OzSMSA_NPI.NpiName.ISDN;
      }

      // This runs for loaded objects too, so keep-alive is on whatever was stored.
      TimerConfig.KeepConnectionEnabled = true;

      // Example: loaded with WindowSize 0, it becomes 1; loaded with 5, it stays 5.
      if (WindowSize == 0)
      {
        WindowSize = 1;
      }

      if (this.ThrottlingConfig == null)
      {
        ThrottlingConfig = new OzConf_P_Throttling();
      }
    }
    #endregion

    /// <summary>
    /// Example: Username "abc" gives "SMPP Client:abc;". An empty or null Username gives "SMPP
    /// Client:;".
    /// </summary>
    public string Name
    {
      get
      {
        return "SMPP Client:" + Username + ";";
      }
    }
  }
}

/*
 * Describes the settings of an SMPP server plugin. These are the system ID given to clients at
 * bind, the per-message sub-settings for DCS, ESM, priority flag and user data, a sender ID with a
 * policy for when to apply it, and two logging switches. DataMember marks what the data contract
 * stores, and the OzA_Form attributes place each member on the General, SMS or Advanced tab of the
 * settings form. The constructor sets only SystemID, so the sub-setting objects stay null until
 * they are assigned or loaded.
 */
using System;
using Ozeki.Common;
using System.Runtime.Serialization;
using Ozeki.Libs.Rest.Forms;
using Ozeki.Libs.Rest;

namespace Ozeki.Smpp
{
  /// <summary>
  /// OzSmppAPI object as a smpp server plugin.
  /// </summary>
  [Serializable]
  [DataContract(Name = "OzConf_SMPPServer", Namespace = "Ozeki")]
  public class OzConf_P_SMPPServer : OzConf_P_KeepAlive
  {
    /// <summary>
    /// The labels pair the options. The Use... values fill in the phone number or Sender ID only
    /// when a message has no sender address. The Enforce... values replace whatever sender address
    /// the message carries.
    /// </summary>
    public enum SenderAddressPolicyType
    {
      [OzA_NiceTypeName("Use phone number in General tab, if there is no sender address in the message")]
      UseProvidedPhoneNumber,

      [OzA_NiceTypeName("Use phone number in General tab, ignore sender address in the message")]
      EnforceProvidedPhoneNumberID,

      [OzA_NiceTypeName("Use the above Sender ID, if there is no sender address in the message")]
      UseProvidedSenderID,

      [OzA_NiceTypeName("Use the above Sender ID, ignore sender address in the message")]
      EnforceProvidedSenderID,
    }

    /// <summary>
    /// These are plain fields without DataMember, so the data contract neither writes nor reads
    /// them.
    /// </summary>
    public bool SubmitReferenceFormatInHex;
    public bool SubmitReferenceFormatInLowerCase;

    #region constructor

    public OzConf_P_SMPPServer() : base("SMPP Server") 
    { 
      this.SystemID = "OZEKISYSTEM";
    }

    #endregion

    #region Connection details
    /// <summary>
    /// SystemID will be returned as field in BindRespBody of the BindRespPDU
    /// </summary>
    [DataMember]
    [OzA_NiceTypeName("System ID")]
    [OzA_ComboOption]
    [OzA_List("System ID", Type = typeof(OzGPC_Label))]
    [OzA_Details_ControlTable("System ID", Section = "Identification", Type = typeof(OzGPC_Container))]
    [OzA_Form("System ID", Label = "System ID", TabPage = "General", GroupBox = "Connection details", 
            Description = "Please provide the SMPP server peferences", Popup = "The system ID is sent to the clients when they first connect. This ID is used in the SMPP_BIND_RESP PDU.")]
    public string SystemID { get; set; }

    #endregion

    #region Advanced

    #region DCS
    [DataMember]
    [OzA_Form("DCS", GroupBox = "DCS", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_DCS DCS { get; set; }
    #endregion

    #region ESM
    [DataMember]
    [OzA_Form("ESM", GroupBox = "ESM", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_ESM ESM { get; set;  }
    #endregion
    #region PriorityFlag
    [DataMember]
    [OzA_Form("PriorityFlag", GroupBox = "Priority flag", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_SmppPriorityFlag PriorityFlag { get; set; }
    #endregion
    #region UD
    [DataMember]
    [OzA_Form("UD", GroupBox = "User data", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_UD UD { get; set; }
    #endregion

    #region CanLogCommunication
    /// <summary>
    /// Communication at PDU level.
    /// </summary>
    [DataMember]
    [OzA_Form("CanLogComm", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, GroupBox = "Log level",
        TabPage = "Advanced", GroupBoxHidden = true, After = "Log communication at SMPP protocol layer.")]
    public override bool CanLogCommunication { get; set; }
    #endregion
    #region CanLogMessages
    /// <summary>
    /// Log events sent between server and clients.
    /// </summary>
    [DataMember]
    [OzA_Form("CanLogMsgs", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1002, GroupBox = "Log level",
        TabPage = "Advanced", GroupBoxHidden = true, After = "Log SMPP delivery events.")]
    public bool CanLogMessages { get; set; }
    #endregion
    #region SenderAddress
    [DataMember]
    [OzA_Form("SenderAddress", GroupBox = "Sender ID", GroupBoxHidden = true, TabPage = "SMS")]
    public OzConf_SmppAddress SenderAddress { get; set; }
    #endregion
    #region SenderAddressPolicy
    /// <summary>
    /// An enum property holds its first member, UseProvidedPhoneNumber, whenever nothing else is
    /// assigned or loaded.
    /// </summary>
    [DataMember]
    [OzA_Form("SenderAddressPolicy", Type = typeof(OzGPC_ComboBox_Enum<SenderAddressPolicyType>), Label = "Policy",
        GroupBox = "Sender ID", TabPage = "SMS", CSSStyle = "width:100%")]
    public SenderAddressPolicyType SenderAddressPolicy { get; set; }
    #endregion

    /// <summary>
    /// Both get and set forward to the base class property, so this class keeps no timer settings
    /// of its own. It carries no DataMember attribute.
    /// </summary>
    public OzConf_KeepAliveTimer TimerConfig { get { return base.TimerConfig; } set { base.TimerConfig = value; } }

    #endregion
  }
}

/*
 * Configures a UCP server connection as a serializable SMS network client config. It adds a
 * checksum flag and a window size and overrides the communication-logging flag, each with form
 * attributes for the Advanced tab.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;


namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_UCPServer", Namespace = "Ozeki")]
    public class OzConf_UcpServer : OzConf_P_SMSNetworkClient
    {
        #region UI_CONSTANTS
        /// <summary>
        /// Group box title text kept as a protected constant for derived configs.
        /// </summary>
        protected const string GROUPBOX_OPERATOR_SPECIFIC_OPERATION = "Operator-specific Operation (51)";
        #endregion

        /// <summary>
        /// Leaves the three properties of this class at their type defaults: false, 0 and false.
        /// </summary>
        public OzConf_UcpServer(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Chains to the named constructor with "UCP Server", then sets window size 1, checksums on
        /// and logging on.
        /// </summary>
        public OzConf_UcpServer()
            : this("UCP Server")
        {
            WindowSize = 1;
            IncludeChecksumInPDU = true;
            CanLogCommunication = true;
        }

        #region PUBLIC_PROPERTIES
        [DataMember]
        [OzA_Form("SendChecksums", Label = "Include checksum in PDU", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Operator-specific settings")]
        public bool IncludeChecksumInPDU { get; set; }

        [DataMember]
        [OzA_Form("ProtocolWindowSize", Label = "Window size", TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Connection", CSSStyle = "width: 70px;", Description = "If your UCP service provider supports windowing, increase the window size.")]
        public int WindowSize { get; set; }

        /// <summary>
        /// Overridden only to attach its own form attribute, which shows a checkbox in the Advanced
        /// tab's log-level group.
        /// </summary>
        [DataMember]
        [OzA_Form("CanLog", Label = "", LabelPosition = OzA.LabelPosition.After,
            Type = typeof(OzGPC_CheckBox), Order = 1001, GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, After = "Log communication at the UCP protocol layer.")]
        public override bool CanLogCommunication { get; set; }
        #endregion
    }
}

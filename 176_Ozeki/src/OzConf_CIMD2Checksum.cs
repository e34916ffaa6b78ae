/*
 * Settings for the CIMD2 checksum layer: whether it logs traffic and whether it appends a checksum
 * to outgoing PDUs. Both are on by default.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    [DataContract( Name = "OzConf_CIMD2Checksum", Namespace = "Ozeki" )]
    public class OzConf_CIMD2Checksum: OzConf_P
    {
        [OzA_Form( "CanLog", Label = "", Type = typeof( OzGPC_CheckBox ), GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, Order = 1001, After = "Log communication at the CIMD2 protocol layer." )]
        [DataMember]
        public override bool CanLogCommunication { get; set; }
        /// <summary>
        /// When false, outgoing data passes down unchanged. Incoming checksum checking does not
        /// read this flag.
        /// </summary>
        [OzA_Form( "SendChecksums", Label = "Include checksum in PDU", GroupBox = "Operator-specific settings", TabPage = "Advanced", GroupBoxHidden = true )]
        [DataMember]
        public bool IncludeChecksumInPDU { get; set; }

        public OzConf_CIMD2Checksum() : base("CIMD2 Checksum")
        {
            CanLogCommunication = true;
	        IncludeChecksumInPDU = true;
        }
    }
}

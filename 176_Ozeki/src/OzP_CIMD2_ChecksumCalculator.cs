/*
 * A protocol layer between the STX/ETX framing and CIMD2 that adds checksums to outgoing PDUs and
 * checks them on incoming ones. Outgoing text gets a checksum appended when the config allows it.
 * Incoming text that does not end in a tab is treated as carrying a two-character checksum at its
 * end. That checksum is checked and stripped before the text is passed up. A mismatch is reported
 * as invalid data.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    [OzA_NiceTypeName( "Checksum calculator" )]
    [DataContract( Name = "OzP_CIMD2_ChecksumCalculator", Namespace = "Ozeki" )]
    public class OzP_CIMD2_ChecksumCalculator : OzP
    {
        public OzP_CIMD2_ChecksumCalculator()
            : base( "P:Cimd2ChecksumCalculator" )
        {
            init();
        }

        public OzP_CIMD2_ChecksumCalculator( OzConf_P acc )
            : base( acc, "P:Cimd2ChecksumCalculator (" + acc.Name + ")" )
        {
            init();
        }

        private void init() {
	        // The CIMD2 formatter makes this layer's logs show STX, ETX and tabs as readable tags.
	        LogFormatter = new OzLogFormatter_Cimd2();
        }

        public OzConf_CIMD2Checksum ServerConfig {
            get { return Config as OzConf_CIMD2Checksum; }
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // With no checksum config, or with the flag off, the data goes down untouched.
            if ( ServerConfig == null || !ServerConfig.IncludeChecksumInPDU ) 
                return SendDataToLayerBelow( data, out transferReferenceIDorErrorMessage );

            string content = data.ToString();
            string pduWithStx = content;
            if ( !pduWithStx.StartsWith( "\u0002" ) )
                pduWithStx = "\u0002" + pduWithStx;

            string checksum = OzPDU_CIMD2.CalculateChecksum( pduWithStx );

            OzPDUString pdu = new OzPDUString( content + checksum );
            return SendDataToLayerBelow( pdu, out transferReferenceIDorErrorMessage );
        }


        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow( ref object data )
        {
            bool processedOk = true;

            string pduWithStx = data.ToString();
            if ( !pduWithStx.StartsWith( "\u0002" ) )
                pduWithStx = "\u0002" + pduWithStx;

            if ( !pduWithStx.EndsWith( "\t" ) ) {
                string pduWithStxEtx = pduWithStx.Substring( 0, pduWithStx.Length - 2 );
                if ( OzPDU_CIMD2.CalculateChecksum( pduWithStxEtx ) == pduWithStx.Substring( pduWithStx.Length - 2 ) ) {
                    data = new OzPDUString( pduWithStxEtx.Substring( 1, pduWithStxEtx.Length - 2 ) );
                    return base.ProcessDataReceivedFromLayerBelow(ref data);
                } else
                    processedOk = false;
            }
            // Reached only when the text ends in a tab, meaning no checksum is present. The data
            // is then passed up unchanged.
            if ( processedOk )
                return base.ProcessDataReceivedFromLayerBelow( ref data );
            
            return PDUReceivedResultType.InvalidDataReceived;
        }


        public override string ToString()
        {
	        return "CIMD2ChecksumCalculator";
        }

        protected override OzConnectionState PerformConnect()
        {
            // Before connecting, this layer adopts the log source of the layer below, so its log
            // entries go to the same source.
            if (LayerBelow != null)
                LogSource = LayerBelow.LogSource;
            return base.PerformConnect();
        }
    }
}

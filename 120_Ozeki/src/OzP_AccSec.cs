/*
 * Defines a protocol layer that wraps outgoing string PDUs as Encoded(text) when sending down and
 * unwraps them when receiving from below. It reads its key from an OzConf_P_AccSec configuration.
 * OzProtocolImpl holds static helpers with other wrappers, [encoded: text] and (decoded: text).
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Serialization;


namespace Ozeki
{
    public static class OzProtocolImpl
    {
        public static string encode(string key, string data)
        {
            return "[encoded: "+data+"]";
        }

        public static string decode(string key, string data)
        {
            return "(decoded: " + data + ")";
        }
    }


    [DataContract(Name = "OzP_Enc", Namespace = "Ozeki")]
    public class OzP_Enc : OzP
    {
        public OzP_Enc() : base("P:Encryptor") { }

        public OzP_Enc(OzConf_P acc)
            : base(acc, "P:Encryptor (" + acc.Name + ")")
        {}


        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Data must be an OzPDUString; any other type makes this cast throw.
            string dps = ((OzPDUString)data).ToString();
            // Calls this class's private decode, which hides the OzProtocolImpl helpers of the
            // same name, so "Encoded(abc)" becomes "abc" and the key argument takes no part.
            OzPDUString res = new OzPDUString(decode(ConfigOfProtocol.encryptionKey, dps));
            data = res;
            return PDUReceivedResultType.SendToLayerAbove;
        }

        protected override OzProcResult PerformSendData(object data, out String transferReferenceIDorErrorMessage)
        {
            string dps = ((OzPDUString)data).ToString();
            // Sends "Encoded(abc)" for "abc"; a peer's decode strips this wrapper again.
            OzPDUString res = new OzPDUString(encode(ConfigOfProtocol.encryptionKey, dps));
            return SendDataToLayerBelow(res, out transferReferenceIDorErrorMessage);
        }

        /// <summary>
        /// Throws InvalidCastException when used while the layer's configuration is of another
        /// type.
        /// </summary>
        private OzConf_P_AccSec ConfigOfProtocol { get { return (OzConf_P_AccSec)Config; } }

        private string encode(string key, string s)
        {
            return "Encoded(" + s + ")";
        }

        private string decode(string key, string s)
        {
            // Index 8 skips the eight characters of "Encoded(", and a length of Length minus 9
            // also drops the closing parenthesis. Null input, or input lacking either marker,
            // passes through unchanged.
            if (s != null && s.StartsWith("Encoded(", StringComparison.Ordinal) && s.EndsWith(")", StringComparison.Ordinal))
                return s.Substring(8, s.Length - 9);
            return s;
        }
    }
}

/*
 * Defines a serializable peer message that reports a decryption failure. It carries a station ID,
 * an RSA public key and the encrypted data, and it returns 300 from the base class's
 * validity-period hook.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_DecryptionError")]
    [DataContract(Name = "OzPDU_U2U_DecryptionError", Namespace = "Ozeki")]
    public class OzPDU_U2U_DecryptionError : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "50a9ecfa-2fca-44b9-8edb-2a41ccb4726f";

        [DataMember]
		public string Station_ID;
		[DataMember]
        public string RSAPublickKey;
        [DataMember]
		public string EncryptedData;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_DecryptionError()
        {
        }

        public OzPDU_U2U_DecryptionError(string station_id, string publicKey, string encryptedData)
        {
			Station_ID = station_id;
            RSAPublickKey = publicKey;
			EncryptedData = encryptedData;
        }

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }

        public override string ToString()
        {
            // The summary appends the station ID and the key but not the encrypted data. It calls
            // ToString on RSAPublickKey, so that field must be non-null here.
            return base.ToString() + "; " + Station_ID + "; " + RSAPublickKey.ToString();
        }
    }
}

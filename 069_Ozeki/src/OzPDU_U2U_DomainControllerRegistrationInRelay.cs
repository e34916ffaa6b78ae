/*
 * Registers a domain controller with a relay by sending its domain name and RSA public key. The
 * message lives five minutes instead of the base seven days, and ToString appends the domain to
 * the type name.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_DomainControllerRegistrationInRelay",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_DomainControllerRegistrationInRelay")]
    public class OzPDU_U2U_DomainControllerRegistrationInRelay
        :
            OzPDU_U2U
    {
        public new const string CommandID = "3ce0c1b9-005f-44d4-9454-321fdbff8b2b";
        [DataMember]
        public string Domain;
        [DataMember]
        public string RSAPublicKey;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_DomainControllerRegistrationInRelay()
        {
        }
        /// <summary>
        /// The base constructor has already stamped CreateDate and ValidUntil with the 300-second
        /// period overridden below.
        /// </summary>
        public OzPDU_U2U_DomainControllerRegistrationInRelay( string domain, string publicKey )
        {
            this.Domain = domain;
            this.RSAPublicKey = publicKey;
        }

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }

        public override string ToString()
        {
            return base.ToString() + "; " + Domain;
        }
    }
}

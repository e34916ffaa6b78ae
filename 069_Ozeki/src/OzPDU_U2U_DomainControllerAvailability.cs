/*
 * Announces whether a domain controller for a domain is connected, along with the controller's
 * station ID and public key. The state travels as the text "Connected" or "Disconnected" and is
 * mapped to and from OzConnectionState, and the message lives five minutes.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_DomainControllerAvailability",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_DomainControllerAvailability")]
    public class OzPDU_U2U_DomainControllerAvailability
        :
            OzPDU_U2U
    {
        public new const string CommandID = "0ea32d70-9cab-40b8-8eaa-39b73e58643d";
        [DataMember]
        public string Domain;
        [DataMember]
        public string StationIdOfDomainController;
        [DataMember]
        public string PublicKeyOfDomainController;
        [DataMember]
        public string ConnectionState;
        public const string CONNECTIONSTATE_Disconnected = "Disconnected";
        public const string CONNECTIONSTATE_Connected = "Connected";

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_DomainControllerAvailability()
        {
        }
        /// <summary>
        /// The base constructor has already stamped both dates with the 300-second period before
        /// these assignments run.
        /// </summary>
        public OzPDU_U2U_DomainControllerAvailability( string domain, OzConnectionState connectionState, string stationIdOfDomainController, string publicKeyOfDomainController )
        {
            Domain = domain;
            SetConnectionState( connectionState );
            StationIdOfDomainController = stationIdOfDomainController;
            PublicKeyOfDomainController = publicKeyOfDomainController;
        }

        /// <summary>
        /// Five minutes instead of the base seven days, applied when the base constructor sets
        /// ValidUntil.
        /// </summary>
        protected override int getValidityPeriodInSeconds()
        {
            return 300; // 5*60
        }

        /// <summary>
        /// Only OzConnectionState.Connected maps to "Connected"; every other value is stored as
        /// "Disconnected".
        /// </summary>
        public void SetConnectionState( OzConnectionState connectionState )
        {
            if (connectionState== OzConnectionState.Connected ) 
            {
                ConnectionState= OzPDU_U2U_DomainControllerAvailability.CONNECTIONSTATE_Connected;
            }
            else
            {
                ConnectionState = OzPDU_U2U_DomainControllerAvailability.CONNECTIONSTATE_Disconnected;
            }
        }

        /// <summary>
        /// Requires an exact, case-sensitive "Connected"; null or any other text, including a
        /// decoded value from another sender, reads as Disconnected.
        /// </summary>
        public OzConnectionState GetConnectionState()
        {
            if ( ConnectionState == OzPDU_U2U_DomainControllerAvailability.CONNECTIONSTATE_Connected )
            {
                return OzConnectionState.Connected;
            }
            else
            {
                return OzConnectionState.Disconnected;
            }
        }

        public override string ToString()
        {
            return base.ToString() + "; " + Domain + "; " + ConnectionState + "; " + StationIdOfDomainController;
        }
    }
}

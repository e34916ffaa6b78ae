using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A relay's notice that it stored the referenced data PDU for later delivery (store and
    /// forward); it asks for no ack.
    /// </summary>
    [DataContract(Name = "OzPDU_S2S_DataStored", Namespace = "Ozeki")]
    [OzA_NiceTypeName("OzPDU_S2S_DataStored")]
    public class OzPDU_S2S_DataStored : OzPDU_S2S_Response
    {
        public new const string CommandID = "566d0a3a-d41b-4e85-94ba-3b4980b30e95";

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }

        public OzPDU_S2S_DataStored()
        {
        }

        public OzPDU_S2S_DataStored(string pduid) : base(pduid) { }

        public override bool IsAckRequest()
        {
            return false;
        }

        public override string ToString()
        {
            return base.ToString() + "; " + ReferencedPduID;
        }
    }

    /// <summary>
    /// A relay's notice that it could not forward the referenced data PDU; answered with an
    /// OzPDU_S2S_DataRejectedAck.
    /// </summary>
    [DataContract(Name = "OzPDU_S2S_DataRejected", Namespace = "Ozeki")]
    [OzA_NiceTypeName("OzPDU_S2S_DataRejected")]
    public class OzPDU_S2S_DataRejected : OzPDU_S2S_Response
    {
        public new const string CommandID = "6326e30b-ee16-43b8-bddc-705fcf4dbdb7";

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }

        public OzPDU_S2S_DataRejected()
        {
        }

        public OzPDU_S2S_DataRejected(string pduid) : base(pduid) { }

        public override bool IsAckRequest()
        {
            return true;
        }

        public override bool IsAck()
        {
            return false;
        }

        public override OzPDU_S2S_Response GetAck()
        {
            return new OzPDU_S2S_DataRejectedAck(ID)
            {
                FromStation = OzFeatureMyComputer.StationID,
                ToStation = FromStation
            };
        }

        public override string ToString()
        {
            return base.ToString() + "; " + ReferencedPduID;
        }
    }

    /// <summary>
    /// A relay's answer to a station that connected to it: go to this other relay (its station
    /// ID, network endpoint and public key) instead (OzRelayManager.RedirectIncomingRequestsTo).
    /// </summary>
    [DataContract(Name = "OzPDU_S2S_Redirect", Namespace = "Ozeki")]
    [OzA_NiceTypeName("OzPDU_S2S_Redirect")]
    public class OzPDU_S2S_Redirect : OzPDU_S2S
    {
        public new const string CommandID = "bd23a930-b0f8-4bfa-9347-9b1cac2359eb";

        [DataMember]
        public string RelayStationID;

        [DataMember]
        public string RelayEndpoint;

        [DataMember]
        public string RelayPublicKey;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }

        public OzPDU_S2S_Redirect()
        {
        }

        public OzPDU_S2S_Redirect(string relayStationID, string relayEndpoint, string relayPublicKey)
        {
            RelayStationID = relayStationID;
            RelayEndpoint = relayEndpoint;
            RelayPublicKey = relayPublicKey;
            FromStation = OzFeatureMyComputer.StationID;
        }

        public override string ToString()
        {
            return base.ToString() + "; " + RelayStationID + " at " + RelayEndpoint;
        }
    }
}

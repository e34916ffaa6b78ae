/*
 * Data contract for one entry of a Nexmo submit response's "messages" array. It maps hyphenated
 * JSON keys to properties with private setters that the serializer fills. ToString builds a log
 * line that shows the status by its nice type name.
 */
using System;
using Ozeki.Base;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "messages")]
    public class OzNexmoMessageSubmitResult
    {
        [DataMember(Name = "to")]
        public string To { get; private set; }

        [DataMember(Name = "message-id")]
        public string MessageID { get; private set; }

        [DataMember(Name = "status")]
        public OzNexmoMessageStatus Status { get; private set; }

        [DataMember(Name = "remaining-balance")]
        public float RemainingBalance { get; private set; }

        [DataMember(Name = "message-price")]
        public float MessagePrice { get; private set; }

        [DataMember(Name = "network")]
        public string Network { get; private set; }

        public override string ToString()
        {
            return String.Format("ID: {0}, To: {1}, Status: {2}, Message price: {3}, Remaining balance: {4}", MessageID, To, OzA_NiceTypeName.Get(Status), MessagePrice, RemainingBalance);
        }
    }
}

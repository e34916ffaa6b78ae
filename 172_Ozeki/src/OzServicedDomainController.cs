/*
 * Describes a serviced domain controller by its domain name, station ID and public key, serialized
 * through DataContract and shown in forms and lists. The domain name doubles as the item's ID.
 * ToCsv and FromCsv convert it to and from semicolon-separated text.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.Voice;

namespace Ozeki
{
    [OzA_NiceTypeName("Domain controller")]
    [DataContract(Name = "OzServicedDomainController", Namespace = "Ozeki")]
    [OzA_Description("A serviced domain controller.")]
    public class OzServicedDomainController : OzManagedItem
    {

        [DataMember]
        [OzA_Form("DomainName", Label = "DomainName", Description = "The domain name of the domain controller", GroupBox = "Domain", TabPage = "General")]
        [OzA_List("Domain")]
        public string DomainName { get; set; }
        [DataMember]
        [OzA_Form("StationID", Label = "StationID", Description = "The station ID of the domain controller", GroupBox = "Domain", TabPage = "General")]
        [OzA_List("Station ID")]
        public string StationID { get; set; }
        [DataMember]
        [OzA_Form("PublicKey", Label = "Public key", Description = "The public key of the domain controller", GroupBox = "Domain", TabPage = "General")]
        public string PublicKey { get; set; }

        /// <summary>
        /// Two controllers with the same domain name therefore share one ID.
        /// </summary>
        protected override string GetID()
        {
            return DomainName;
        }

        public OzServicedDomainController()
        {
        }
        public OzServicedDomainController(string domainName, string stationID, string publicKey)
        {
            DomainName = domainName;
            StationID = stationID;
            PublicKey = publicKey;
        }

        /// <summary>
        /// Joins the fields in a fixed order, for example "a.com;ST1;KEY". A field containing ';'
        /// would split differently when read back.
        /// </summary>
        public string ToCsv()
        {
            return DomainName + ";" + StationID + ";" + PublicKey;
        }
        /// <summary>
        /// With fewer than three parts, for example "a.com;ST1", it returns an object whose fields
        /// are all null rather than throwing. Parts after the third are ignored.
        /// </summary>
        public static OzServicedDomainController FromCsv(string csv)
        {
            var result = new OzServicedDomainController();
            var vs = csv.Split(';');
            if (vs.Length < 3) return result;
            result.DomainName = vs[0];
            result.StationID = vs[1];
            result.PublicKey = vs[2];
            return result;
        }
    }
}

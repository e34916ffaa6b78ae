/*
 * A link between a computer id (A) and an IP address id (B), stored in the
 * "ozcomputer_ozipaddress" table. It records when the pair was first and last seen, and its id is
 * built from the two ends.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Computer IP", Plural = "Computer IP")] 
    [OzA_SQLTable("ozcomputer_ozipaddress")]
    [System.Runtime.Serialization.DataContract(Name = "OzComputerIpAddressLink", Namespace = "Ozeki")]
    public class OzComputerIpAddressLink : OzItemLink
    {
        /// <summary>
        /// Joins the two ends with an underscore. For example, A "12" and B "7" give "12_7", so
        /// each computer/address pair has a single id.
        /// </summary>
        protected override string GetID()
        {
            return A + "_" + B;
        }

        #region A B ovveride
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("computer_id", DataType = OzDataType.Varchar255)]
        public override string A { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ipaddress_id", DataType = OzDataType.Varchar255)]
        public override string B { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("firstseen", DataType = OzDataType.DateTime)]
        public DateTime FirstSeen { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("lastseen", DataType = OzDataType.DateTime)]
        public DateTime LastSeen { get;set; }
        #endregion
        /// <summary>
        /// Both timestamps start at the same creation moment, so a new link has FirstSeen equal to
        /// LastSeen.
        /// </summary>
        public OzComputerIpAddressLink() : base()
        {
            FirstSeen = OzDateTime.Now;
            LastSeen = FirstSeen;
        }
    }
}

/*
 * Reports the availability of one or more connections, packing each OzAvailability into a CSV
 * string in Availabilities so the base class's string-array encoding can carry it. The message
 * lives five minutes instead of the base seven days, and Authoritive is a text flag that starts as
 * "False". Senders fill the array with SetFriendAvailabilities and receivers rebuild the objects
 * with GetFriendAvailabilities.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_AvailabilityUpdate",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_AvailabilityUpdate")]
    [KnownType(typeof(OzFriendship))]
    public class OzPDU_U2U_AvailabilityUpdate
        :
            OzPDU_U2U
    {
        public new const string CommandID = "0dd10aa8-f755-447b-bf88-2b24e70bc4f9";
        [DataMember]
        public string[] Availabilities;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        [DataMember]
        public string Authoritive { get; set; }

        /// <summary>
        /// The base constructor has already run with the overridden 300-second period before this
        /// body sets the flag, and the other two constructors chain here first.
        /// </summary>
        public OzPDU_U2U_AvailabilityUpdate()
        {
            Authoritive = "False";
        }
        public OzPDU_U2U_AvailabilityUpdate( OzAvailability av )
            :
                this()
        {
            SetFriendAvailabilities( av );
        }
        public OzPDU_U2U_AvailabilityUpdate( List<OzAvailability> avs )
            :
                this()
        {
            SetFriendAvailabilities( avs );
        }

        /// <summary>
        /// Five minutes; the base constructor calls this while stamping ValidUntil.
        /// </summary>
        protected override int getValidityPeriodInSeconds()
        {
            return 300; // 5*60
        }

        public void SetFriendAvailabilities( OzAvailability av )
        {
            List<string> avsAsStrings = new List<string>();
            avsAsStrings.Add( av.ToCsv() );
            this.Availabilities = avsAsStrings.ToArray();
        }
        /// <summary>
        /// Drops entries whose CSV text equals one already added, keeping the first occurrence and
        /// the input order; for example, three availabilities with two identical CSV forms yield a
        /// two-element array.
        /// </summary>
        public void SetFriendAvailabilities( List<OzAvailability> avs )
        {
            List<string> avsAsStrings = new List<string>();
            foreach ( OzAvailability av in avs )
            {
                string av_csv = av.ToCsv();
                 if( ! avsAsStrings.Contains( av_csv ) )
                {
                    avsAsStrings.Add( av_csv );
                }
            }
            this.Availabilities = avsAsStrings.ToArray();
        }

        /// <summary>
        /// Skips null or empty strings and parses each remaining entry with OzAvailability.FromCsv,
        /// keeping the array's order.
        /// </summary>
        public List<OzAvailability> GetFriendAvailabilities()
        {
            List<OzAvailability> avs = new List<OzAvailability>();
            foreach ( string avAsString in Availabilities )
            {
                if ( !string.IsNullOrEmpty( avAsString ) )
                {
                    OzAvailability av = OzAvailability.FromCsv( avAsString );
                    avs.Add( av );
                }
            }
            return avs;
        }

        /// <summary>
        /// With exactly one entry it shows that connection's username, state and state info; with
        /// zero or several entries it shows only the count.
        /// </summary>
        public override string ToString()
        {
            if ( Availabilities.Length != 1 )
            {
                return base.ToString() + "; " + Availabilities.Length.ToString() + " availability updates";
            }
            else
            {
                OzAvailability availability = OzAvailability.FromCsv( Availabilities[0] );
                string name = CyneTraStrings.GetUsername( availability.ConnectionID );
                string stateAsStr = name + ": " + availability.ConnectionState.ToString() + " (" + availability.ConnectionStateInfo + ") ";
                return base.ToString() + "; " + stateAsStr;
            }
        }

    }
}

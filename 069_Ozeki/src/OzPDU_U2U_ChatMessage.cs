/*
 * Carries a chat message between users by copying an OzMessage into flat string members and
 * rebuilding one with ToMessage. The constructor splits each connection into an ID and a station,
 * writes both dates as invariant UTC strings and turns tags into "key:value" strings. ToMessage
 * reverses these steps, with fallbacks for missing addresses and unparseable dates. Fork copies
 * members directly rather than using the base JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_ChatMessage",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_ChatMessage")]
    [KnownType(typeof(OzMessage))]
    public class OzPDU_U2U_ChatMessage : OzPDU_U2U
    {
        public new const string CommandID = "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4";
        [DataMember]
        public string MessageID;
        [DataMember]
        public string FromConnection;
        [DataMember]
        public string FromStation;
        [DataMember]
        public string FromAddress;
        [DataMember]
        public string ToConnection;
        [DataMember]
        public string ToStation;
        [DataMember]
        public string ToAddress;
        [DataMember]
        public string Text;
        [DataMember]
        public string Signature;
        [DataMember]
        public string[] Tags;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_ChatMessage()
        {
        }
        /// <summary>
        /// An explicit station on the message wins over the one parsed from the connection.
        /// Example: if msg.FromConnection splits into "u1" and "s1" and msg.FromStation is "s2",
        /// FromStation becomes "s2" and FromConnectionAndStation "u1@s2"; with an empty
        /// msg.FromStation both use "s1".
        /// </summary>
        public OzPDU_U2U_ChatMessage( OzMessage msg )
            :
                this()
        {
            string fromConnectionID;
            string fromConnectionStation;
            CyneTraStrings.GetConnectionIDAndStation( msg.FromConnection, out fromConnectionID, out fromConnectionStation );
            string toConnectionID;
            string toConnectionStation;
            CyneTraStrings.GetConnectionIDAndStation( msg.ToConnection, out toConnectionID, out toConnectionStation );
            this.FromConnection = fromConnectionID;
            this.FromStation =
                String.IsNullOrEmpty( msg.FromStation )
                    ?
                        fromConnectionStation
                    :
                        msg.FromStation;
            // The combined form uses the split connection ID, followed by the chosen station.
            this.FromConnectionAndStation = fromConnectionID + "@" + FromStation;
            this.FromAddress = msg.FromAddress;
            this.ToAddress = msg.ToAddress;
            this.ToConnection = toConnectionID;
            this.ToStation =
                String.IsNullOrEmpty( msg.ToStation )
                    ?
                        toConnectionStation
                    :
                        msg.ToStation;
            this.ToConnectionAndStation = toConnectionID + "@" + ToStation;
            this.Text = msg.Text;
            this.MessageID = msg.ID;
            // Replaces the timestamps stamped by the base constructor with the message's own dates
            // converted to UTC, so the PDU expires when the message does.
            this.CreateDate = msg.CreateDate.ToUniversalTime().ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
            this.ValidUntil = msg.ValidUntil.ToUniversalTime().ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
            this.Signature = msg.Signature;
            Dictionary<string,string> tagsCopy =
                msg.Tags.GetTagsCopy();
            UpdateTags( tagsCopy );
        }

        /// <summary>
        /// Replaces Tags entirely rather than merging. Each entry becomes "key:value", and
        /// ToMessage splits only at the first colon, so a value containing colons round-trips
        /// intact: "lang:en:gb" gives key "lang" and value "en:gb".
        /// </summary>
        public void UpdateTags( Dictionary<string, string> tagsCopy )
        {
            List<string> tags = new List<string>();
            foreach ( KeyValuePair<string,string> kvp in tagsCopy )
            {
                tags.Add( kvp.Key + ":" + kvp.Value );
            }
            this.Tags = tags.ToArray();
        }

        /// <summary>
        /// Empty addresses fall back to the connection IDs, and stored dates are read as UTC and
        /// converted to local time.
        /// </summary>
        public OzMessage ToMessage()
        {
            OzMessage result = new OzMessage();
            result.FromConnection = this.FromConnection;
            result.FromStation = this.FromStation;
            result.FromAddress = string.IsNullOrEmpty(this.FromAddress) ? this.FromConnection : this.FromAddress;
            result.ToConnection = this.ToConnection;
            result.ToStation = this.ToStation;
            result.ToAddress = string.IsNullOrEmpty(this.ToAddress) ? this.ToConnection : this.ToAddress;
            result.Text = this.Text;
            result.ID = this.MessageID;
            result.Signature = this.Signature;

            DateTime cd;
            // An unparseable creation date becomes the current local time.
            if ( !DateTime.TryParse( this.CreateDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out cd ) )
            {
                result.CreateDate = DateTime.Now;
            }
            else
            {
                DateTime cdUtc = DateTime.SpecifyKind( cd, DateTimeKind.Utc );
                result.CreateDate = cdUtc.ToLocalTime();
            }

            DateTime vu;
            // An unparseable expiry becomes seven days from now, the same span as the base default
            // lifetime.
            if ( !DateTime.TryParse( this.ValidUntil, CultureInfo.InvariantCulture, DateTimeStyles.None, out vu ) )
            {
                result.ValidUntil = DateTime.Now.AddDays( 7 );
            }
            else
            {
                DateTime vuUtc = DateTime.SpecifyKind( vu, DateTimeKind.Utc );
                result.ValidUntil = vuUtc.ToLocalTime();
            }

            foreach ( string tag in this.Tags )
            {
                // The limit of 2 splits only at the first colon; a tag with no colon goes to the
                // single-argument AddTag.
                string[] pair = tag.Split( new char[] { ':' }, 2 );
                if ( pair.Length == 2 )
                {
                    result.Tags.AddTag( pair[0], pair[1] );
                }
                else
                {
                    result.Tags.AddTag( tag );
                }
            }

            return result;
        }

        public override string ToString()
        {
            return OzA_NiceTypeName.GetName( GetType() ) + "; " + FromConnection + " (" + FromAddress + ") -> " + ToConnection + " (" + ToAddress + ")";
        }

        /// <summary>
        /// The object initializer runs after the constructor, so the copied dates replace the
        /// freshly stamped ones. ID is not copied, so the fork gets a new GUID on its first read,
        /// and ToArray gives the fork its own Tags array, so changing one array leaves the other as
        /// it is.
        /// </summary>
        public override OzPDU_U2U Fork()
        {
            return
                new OzPDU_U2U_ChatMessage()
                {
                    FromConnection = FromConnection,
                    FromStation = FromStation,
                    FromConnectionAndStation = FromConnectionAndStation,
                    FromAddress = FromAddress,
                    ToConnection = ToConnection,
                    ToStation = ToStation,
                    ToConnectionAndStation = ToConnectionAndStation,
                    ToAddress = ToAddress,
                    ValidUntil = ValidUntil,
                    CreateDate = CreateDate,
                    MessageID = MessageID,
                    Text = Text,
                    Signature = Signature,
                    Tags = Tags.ToArray()
                };
        }
    }
}

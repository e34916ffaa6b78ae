/*
 * Works out which domain a conversation belongs to from its participants, then uses that domain to
 * look up the chat DNS record and relay station ID, and builds a name from participant usernames.
 * Domain is cached after the first non-null result, but the DNS record and relay ID are looked up
 * again on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Entity;
using Ozeki.Libs.IndexDb;
using System.IO;

namespace Ozeki
{
    public partial class OzConversation : Ozeki.OzManagedItemWithName, IOzTabpageProvider, IOzConfigProvider, IOzStaticContentProvider
    {

        /// <summary>
        /// Stays null until Domain is first read, and stays null while the conversation has no
        /// participants.
        /// </summary>
        private string _domain;

        // Holds the LOCAL domain of this conversation - i.e. the domain of the other users participating in this conversation.
        public String Domain
        {
            get
            {
                // A null result is not cached, so an empty conversation repeats the participant
                // query on every access.
                if( _domain == null ) _domain = GetDomainOfConversation();

                return _domain;
            }
        }

        private String GetDomainOfConversation()
        {
            // By design, all conversations have only one associated ("local") domain.
            //
            // This domain is the one which all other users that participate in this conversation come from.
            // As such, the ConvID is defined by both the this domain and the domains of the participants of
            // this conversation.
            //
            // As each conversation is unique when it comes to its participants, this means that a conversation is unique with 
            // regards to the participants and the local domain.
            // Finally, to get the local domain, we simply take all participants (all from the same domain), and then
            // take the domain of the first one.
            //
            // This should of course always return the same result.
            //
            // What is maybe not obvious: this function is meant to function on the client and the relay station.
            // When functioning on the relay station, since conversations are shared between two users
            // from the same relay station, the same rule applies. Hence, the domain received on the
            // relay station would be the domain of the clients.

            var friends       = Participants.Select().Query();
            // Sorting without regard to case or culture makes the first ID the same however the
            // query orders its rows, so "Alice" comes before "bob".
            var allUsernames  = friends.Select( x => x.ConnectionID ).OrderBy( x => x, StringComparer.InvariantCultureIgnoreCase ).ToList();

            // With no participants there is no domain, and the DNS lookups below then run with a
            // null Domain.
            if( allUsernames.Count == 0 ) return null;

            return CyneTraStrings.GetDomain( allUsernames[ 0 ] );
        }

        public String RelayStationID
        {
            get
            {
                // This is not cached, so each read makes a fresh DNS lookup.
                return GetRelayStationID();
            }
        }

        private String GetRelayStationID()
        {
            var dns = OzChatDNSClient.Instance.LookupDNSRecord( Domain, true );
            // A missing record is logged as a warning and turned into null, so callers must check
            // for null.
            if( dns == null )
            {
                OzLogger.Log( OzChatClient.Instance.LogSource, LogLevel.Warning, "Could not determine hosting relay for: " + Domain ); 
                return null;
            }

            return dns.RelayStationID;
        }

        public OzChatDNSRecord DNS
        {
            get
            {
                return GetDNS();
            }
        }

        private OzChatDNSRecord GetDNS()
        {
            // Uses the same lookup as GetRelayStationID but returns the whole record rather than
            // just its relay ID.
            var dns = OzChatDNSClient.Instance.LookupDNSRecord( Domain, true );
            if( dns == null )
            {
                OzLogger.Log( OzChatClient.Instance.LogSource, LogLevel.Warning, "Could not determine hosting relay for: " + Domain ); 
                return null;
            }

            return dns;
        }

        private string createName()
        {
            var ids = getRealParticipantIDs( Participants.Select().Query() );
            var names = new List<string>();

            foreach( var id in ids )
            {
                var name = CyneTraStrings.GetUsername( id );
                names.Add( name );
            }

            // Names keep the order that getRealParticipantIDs returns them in, and no participants
            // gives an empty string.
            return String.Join( ",", names );
        }
    }
}

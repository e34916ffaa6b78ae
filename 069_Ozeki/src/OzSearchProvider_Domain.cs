using System.Collections.Generic;

namespace Ozeki {
    /// <summary>
    ///  A search provider for a single domain. Within a domain, there are advanced queries that let
    ///  make the search narrower or wider. This is the only search provider type that is extensible.
    /// </summary>
    public class OzSearchProvider_Domain : OzSearchProvider {
        private Dictionary<string, string> searchAliases;

        public void SearchRequest_WithDeviceNumber(string query, string deviceNumber) {
            OzP2PRemoteStation remoteStation;
            if (!OzP2PRemoteStationManager.Instance.GetStationID(deviceNumber, out remoteStation)) {
                // In this case, the search was saying device:<device-number>. We found that
                // the device number doesn't point to a known StationID, so we return empty
                // response. This is only confusing, if a user happens to type in a 9 digit text
                // in the search field when he wanted to search a keyword.
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            sendQueryToStationOfDeviceNumber(query, remoteStation);
        }

        private void sendQueryToStationOfDeviceNumber(string query, OzP2PRemoteStation stationID) {
            // The directory for a device is the "localhost" domain controller on that station,
            // reached through the relay listed in its DNS record.
            string localhostAtStation = "localhost@" + stationID.StationID;
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(localhostAtStation, true);
            if (record == null) {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            // The request carries "@localhost@station" instead of the user's text. The alias map
            // lets the reply, which arrives keyed by that string, be reported under the original
            // query.
            string keyInSearchAliases = "@" + localhostAtStation;
            lock (searchAliases) {
                // Only one pending alias is kept per station, so a newer query to the same station
                // replaces the older one's mapping.
                if (searchAliases.ContainsKey(keyInSearchAliases))
                    searchAliases.Remove(keyInSearchAliases);
                searchAliases.Add(keyInSearchAliases, query);
            }

            OzPDU_U2U_FriendSearchRequest searchRequest = new OzPDU_U2U_FriendSearchRequest(
                "@" + localhostAtStation, OzFeatureEncryption.RSAKey.PublicKey); // Use |PublicKey|, not |PublicKeyPack|, because it doesn't contain password.
            string fromConnectionAndStation = ChatAccount.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toConnectionAndStation = "RelayController@localhost@" + record.RelayStationID;
            OzChatClient.Instance.MasterSendMessage(
                ChatAccount.LogSource, record.RelayPublicKey,
                fromConnectionAndStation, toConnectionAndStation, searchRequest);
        }

        public void SearchRequest_WithStation(string query, string domain, string station) {
            // The domain part is not used, because a station is always addressed through its own
            // localhost domain.
            sendQueryToStation(query, "localhost@" + station);
        }

        /// <summary>
        /// Localhost is always the domain controller in the specified station.
        /// </summary>
        private void sendQueryToStation(string query, string localhostAtStation) {
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(localhostAtStation, true);
            if (record == null) {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            // Cannot use alias-removal mechanism of this search provider, because search is sent to a station. 

            OzPDU_U2U_FriendSearchRequest searchRequest = new OzPDU_U2U_FriendSearchRequest(
                query + "@" + localhostAtStation, OzFeatureEncryption.RSAKey.PublicKey);
            string fromConnectionAndStation = ChatAccount.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toConnectionAndStation = "RelayController@localhost@" + record.RelayStationID;
            OzChatClient.Instance.MasterSendMessage(
                ChatAccount.LogSource, record.RelayPublicKey,
                fromConnectionAndStation, toConnectionAndStation, searchRequest);
        }

        public void SearchRequest_WithDomain(string query, string domain) {
            // The localhost fallback domain has no directory to query, so it answers with an empty
            // list at once.
            if (domain == "localhost") {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            if (OzChatDNSClient.Instance.LookupDNSRecord(domain, true) == null) {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            sendQueryToDomain(query, domain);
        }

        /// <summary>
        /// Resolves DNS from cache
        /// Send search request to domain controller
        /// </summary>
        private bool sendQueryToDomain(string query, string domainName) {
            OzPDU_U2U_FriendSearchRequest searchRequest = new OzPDU_U2U_FriendSearchRequest(
                query, OzFeatureEncryption.RSAKey.PublicKey); // Use |PublicKey|, not |PublicKeyPack|, because it doesn't contain password.
            // SearchRequest_WithDomain has already checked that this record exists, which is why
            // there is no null check here.
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(domainName, true);
            string fromConnectionAndStation = ChatAccount.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toConnectionAndStation = "DomainController@" + domainName + "@" + record.DomainControllerStationID;
            OzChatClient.Instance.MasterSendMessage(
                ChatAccount.LogSource, record.DomainControllerPublicKey,
                fromConnectionAndStation, toConnectionAndStation, searchRequest);
            return true;
        }

        public void SearchRequest_LookupLocalhostAndMyDomain(string query) {
            // An account in the localhost domain has no domain controller to ask, so an empty
            // result is returned instead.
            if (ChatAccount.Domain == "localhost") {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }

            OzPDU_U2U_FriendSearchRequest searchRequest
                = new OzPDU_U2U_FriendSearchRequest(query,
                    OzFeatureEncryption.RSAKey.PublicKey); // Use |PublicKey|, not |PublicKeyPack|, because it doesn't contain password.
            // When the account's own domain does not resolve, an empty result is returned.
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(ChatAccount.Domain, true);
            if (record == null) {
                CallOnSearchResponseReceived(query, new List<OzFriend>());
                return;
            }
            string fromConnectionAndStation = ChatAccount.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toConnectionAndStation = "DomainController@" + ChatAccount.Domain + "@" + record.DomainControllerStationID;
            OzChatClient.Instance.MasterSendMessage(
                ChatAccount.LogSource, record.DomainControllerPublicKey,
                fromConnectionAndStation, toConnectionAndStation, searchRequest);
        }

        public OzSearchProvider_Domain() {
            searchAliases = new Dictionary<string, string>();
        }

        public override void SearchRequest(string query) {
            if (string.IsNullOrEmpty(query)) {
                SearchRequest_LookupLocalhostAndMyDomain(query);
                return;
            }

            // Dashes are dropped only for the device-number check. "123-456-789" becomes nine
            // digits and is routed by device number, while the original query text is still the
            // one reported back.
            string strippedQuery = query.Replace("-", "");
            if (CyneTraStrings.IsDigitsOnly(strippedQuery) && strippedQuery.Length == 9) {
                SearchRequest_WithDeviceNumber(query, strippedQuery);
                return;
            }

            // A query with no "@" goes to a domain only when it contains a dot and already
            // resolves. Otherwise it becomes a keyword search in the account's own domain.
            if (query.Contains("@") == false) {
                if (query.Contains(".") && OzChatDNSClient.Instance.LookupDNSRecord(query, true) != null)
                    SearchRequest_WithDomain(query, query);
                else
                    SearchRequest_LookupLocalhostAndMyDomain(query);
                return;
            }

            string[] atSplits = query.Split('@');
            // Split on a string that contains "@" always gives at least two parts, so this branch
            // is only a guard.
            if (atSplits.Length < 2) {
                SearchRequest_ReturnEmptyResponse(query);
                return;
            }

            if (atSplits.Length == 2) {
                string user = atSplits[0];
                string domain = atSplits[1];
                SearchRequest_WithDomain(query, domain);
                return;
            }

            // user@domain@station is searched by station. Only the user part travels as the query,
            // and the domain part is not used for routing.
            if (atSplits.Length == 3) {
                string user = atSplits[0];
                string domain = atSplits[1];
                string station = atSplits[2];
                SearchRequest_WithStation(user, domain, station);
                return;
            }

            SearchRequest_ReturnEmptyResponse(query);
        }

        public void SearchRequest_ReturnEmptyResponse(string query) {
            CallOnSearchResponseReceived(query, new List<OzFriend>());
        }

        public void CallOnSearchResponseFromDirectory(string query, List<OzFriend> result) {
            // Replies to an aliased query are renamed back to the user's text and the alias is
            // dropped. Replies without an alias pass through unchanged, and Remove on a missing
            // key is harmless.
            lock (searchAliases) {
                string origQuery = query;
                if (searchAliases.ContainsKey(query))
                    query = searchAliases[origQuery];
                searchAliases.Remove(origQuery);
            }

            CallOnSearchResponseReceived(query, result);
        }
    }
}

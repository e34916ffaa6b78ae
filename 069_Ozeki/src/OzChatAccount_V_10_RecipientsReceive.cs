/*
 * Passes a directory search response to the domain search of the friend search host; _searchHost
 * is created by SendFriendSearchRequest and cleared on dispose.
 */
using Ozeki;
namespace Ozeki
{
    partial class OzChatAccount
    {
        public void processFromDirectory_FriendSearchResponse(OzPDU_U2U_FriendSearchResponse pdu)
        {
            _searchHost.DomainSearch.CallOnSearchResponseFromDirectory(pdu.SearchQuery, pdu.GetSearchResult());
        }
    }
}

/*
 * Manages the stored friend records: it finds friends by matching a copy whose station is cleared,
 * adds a new record when none matches, and decides whether a friend counts as local. Locality is
 * checked in order: the friend's station ID, then domain control through a DNS lookup, then
 * availability records from this station. The admin view gets a filter combo attached to its grid.
 * Adding a friend logs warnings for suspicious connection IDs but still passes the item on to the
 * base add.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Friends")]
    [OzA_Description("View friends")]
    [OzA_Icon("OzUserFriendshipManager.svg")]
    public class OzFriendManager : OzItemManager<OzFriend>
    {
        /// <summary>
        /// Builds the base admin control, then finds the grid inside it: a grid-with-form wraps
        /// one, and a plain grid is the control itself. For any other admin type the grid stays
        /// null and no friend filter combo is added.
        /// </summary>
        public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, Expression<System.Func<OzFriend, bool>> filter)
        {
            var gpc = base.Admin(entityDescription, type, filter);
            OzGPC_Grid<OzFriend> grid = null;
            if (type == OzAdminType.GridWithForm)
            {
                grid = (gpc as OzGPC_GWF<OzFriend>).Grid;
            }
            else if (type == OzAdminType.Grid)
            {
                grid = gpc as OzGPC_Grid<OzFriend>;
            }
            if (grid != null)
            {
                var filterCombo = new OzGridFilterCombo_Friend(grid);
                grid.FilterManager.AddComboExpression(null, filterCombo);
            }
            return gpc;
        }

        /// <summary>
        /// Returns true at once when the friend names this station. A station ID that is neither
        /// empty nor "%" names some other station and gives false. Only an empty or "%" station
        /// falls through to the domain and availability checks.
        /// </summary>
        public bool IsLocalFriend(OzFriend friend)
        {
            if (friend.StationID == OzFeatureMyComputer.StationID)
            {
                return true;
            }
            if (friend.StationID != "" && friend.StationID != "%") { return false; }

            if (IsLocallyControlledDomain(friend.Domain)) { return true; }

            // True when at least one client availability record has the same connection ID and was
            // reported by this station.
            bool hasAvailabilityFromLocalStation = OzAvailabilityManagerOfClient.Instance.Select()
                .Where(x => x.ConnectionID == friend.ConnectionID && x.StationID == OzFeatureMyComputer.StationID)
                .Query().Count > 0;
            if (hasAvailabilityFromLocalStation) { return true; }

            return false;
        }

        /// <summary>
        /// Returns false when the DNS lookup finds no record. Otherwise it returns true only if the
        /// domain's controller is this station.
        /// </summary>
        private bool IsLocallyControlledDomain(string domain)
        {
            var rec = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
            if (rec == null) { return false; }
            if (rec.DomainControllerStationID == OzFeatureMyComputer.StationID) { return true; }
            return false;
        }

        /// <summary>
        /// Wraps the connection ID in a fresh friend object so the lookup below can be reused.
        /// </summary>
        public bool FindFriend(string friendConectionID, out OzFriend friend)
        {
            var fr = new OzFriend();
            fr.ConnectionID = friendConectionID;
            return FindFriend(fr, out friend);
        }

        public bool FindFriend(OzFriend friendToFind, out OzFriend friend)
        {
            // The search works on a fork, so ClearStationForNotLocalhost does not change the
            // caller's object. Only the first match is returned. The out value is null when
            // nothing matches.
            var friendCopy = friendToFind.Fork();
            friendCopy.ClearStationForNotLocalhost();
            var friends = Select().Where(x => x.Matches(friendCopy)).Query();
            if (friends.Count > 0)
            {
                friend = friends.First();
                return true;
            }
            friend = null;
            return false;
        }

        /// <summary>
        /// When nothing matches, the fork with its station cleared is what gets added and returned,
        /// not the argument itself. Callers should keep the return value.
        /// </summary>
        public OzFriend FindOrCreateFriend(OzFriend friendToAdd)
        {
            var friendCopy = friendToAdd.Fork();
            friendCopy.ClearStationForNotLocalhost();
            var friends = Select().Where(x => x.Matches(friendCopy)).Query();
            if (friends.Count > 0)
            {
                return friends.First();
            }
            Add(friendCopy);
            return friendCopy;
        }

        /// <summary>
        /// Both checks only log a warning with the current stack trace. The item is still passed on
        /// to the base add in every case.
        /// </summary>
        protected override void CallOnItemAdded(OzFriend item)
        {
            if(string.IsNullOrEmpty(item.ConnectionID))
            {
                OzLogger.Log(OzChatClient.Instance.LogSource, LogLevel.Warning, "Trying to create a friend with empty name? " + System.Environment.StackTrace);
            }
            if (item.ConnectionID != null && item.ConnectionID.EndsWith(".Host"))
            {
                OzLogger.Log(OzChatClient.Instance.LogSource, LogLevel.Warning, "Trying to create a friend ending with .Host? " + System.Environment.StackTrace);
            }
            base.CallOnItemAdded(item);
        }
    }
}

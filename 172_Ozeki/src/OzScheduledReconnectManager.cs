/*
 * Keeps a list of reconnect requests, one per relay station, each carrying the date to reconnect;
 * it is shown as list rows that open a form, with no add button. The manager is a lazily created
 * singleton. Requests are keyed by the relay's station ID, so adding, removing and lookup all go
 * through that ID.
 */
using System;
using Ozeki.Base;
using Ozeki.Ext.P2P;

namespace Ozeki
{
    [OzA_NiceTypeName("Reconnect request")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Form)]
    public class OzReconnectItem : OzManagedItemWithVisibleName
    {
        [OzA_List("Reconnect date")]
        [OzA_Details_ControlTable("Reconnect date", Section = "Identification")]
        public DateTime ReconnectDate { get; set; }
    }
    public class OzScheduledReconnectManager : OzItemManager<OzReconnectItem>
    {
        private static readonly object _sync = new object();

        private static OzScheduledReconnectManager _instance;
        public static OzScheduledReconnectManager Instance
        {
            get
            {
                createInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Double-checked locking makes sure only one instance is built and setup runs once for it.
        /// </summary>
        private static void createInstance()
        {
            if (_instance != null) return;
            lock (_sync)
            {
                if (_instance != null) return;
                _instance = new OzScheduledReconnectManager();
                _instance.setup();
            }
        }

        private OzScheduledReconnectManager()
        {
        }

        private void setup()
        {
        }

        /// <summary>
        /// If a request for this station already exists, the new date is ignored; the first request
        /// stays until RemoveRelay.
        /// </summary>
        public void AddRelay(OzP2PRemoteStation relay, DateTime reconnectDate)
        {
            if (ContainsKey(relay.StationID)) return;
            OzReconnectItem item = new OzReconnectItem();
            item.Name = relay.StationID;
            // ID and Name are both the station ID, which is what ContainsKey and Remove match on.
            item.ID = relay.StationID;
            item.ReconnectDate = reconnectDate;
            Add(item);
        }
        public void RemoveRelay(OzP2PRemoteStation relay)
        {
            Remove(relay.StationID, true);
        }
        public bool ContainsRelay(OzP2PRemoteStation relay)
        {
            return ContainsKey(relay.StationID);
        }
    }
}

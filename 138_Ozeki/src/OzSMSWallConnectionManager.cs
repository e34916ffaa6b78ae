/*
 * Keeps the SMS Wall's own selection of connections drawn from the shared connection manager,
 * persisted under the app. Each connection added is subscribed to the app and gets an inbound
 * routing rule inserted at the front of the rule list; deleting a connection removes both.
 * Connections that already exist at creation are only subscribed here.
 */
using System;
using System.Linq;
using Ozeki.Ext.Business;
using Ozeki.Ext.SMS;

namespace Ozeki
{
    public class OzSMSWallConnectionManager : OzItemManagerSelection<OzC>
    {
        private static readonly object _sync = new object();

        private static OzSMSWallConnectionManager _instance;

        private const bool _setupRoutes = true;

        /// <summary>
        /// Returns without locking once the instance exists; otherwise CreateInstance does the
        /// locked creation.
        /// </summary>
        public static OzSMSWallConnectionManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                CreateInstance();
                
                return _instance;
            }
        }

        /// <summary>
        /// Calling this again has no effect. Subscriptions for existing connections are set up only
        /// when the first instance is created, inside the lock.
        /// </summary>
        public static void CreateInstance()
        {
            lock (_sync)
            {
                if (_instance != null)
                {
                    return;
                }

                _instance = new OzSMSWallConnectionManager();
                _instance.setupSubscriptions();
            }
        }
        
        private OzSMSWallConnectionManager() : base(OzConnectionManager.Instance)
        {
            MakePersistent(OzAppSMSWall.Instance);
        }

        /// <summary>
        /// Subscribes every connection already in the selection. No routing rules are created for
        /// them here.
        /// </summary>
        private void setupSubscriptions()
        {
            foreach (OzC connection in this.Select().Query())
            {
                subscribe(connection);
            }
        }

        /// <summary>
        /// Subscribes the connection and adds its routing rule before the base raises the added
        /// event.
        /// </summary>
        protected override void CallOnItemAdded(OzC i)
        {
            subscribe(i);
            createInboundRoutingRule(i);
            base.CallOnItemAdded(i);
        }

        protected override void CallOnItemDeleted(OzC i, bool raiseEvent = true)
        {
            unsubscribe(i);
            deleteInboundRoutingRule(i);
            base.CallOnItemDeleted(i, raiseEvent);
        }

        /// <summary>
        /// Connections without the subscribers power are skipped silently, and the same check
        /// guards unsubscribe.
        /// </summary>
        private void subscribe(OzC c)
        {
            if (!c.PowerHost.HasPower<OzPowerSubscribers>()) return;

            c.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Subscribe(
                OzFeatureMyComputer.StationID, OzAppSMSWall.Instance.ID, OzAppSMSWall.Instance.ID, true);
        }

        private void unsubscribe(OzC c)
        {
            if (!c.PowerHost.HasPower<OzPowerSubscribers>()) return;

            c.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Unsubscribe(
                OzFeatureMyComputer.StationID, OzAppSMSWall.Instance.ID, OzAppSMSWall.Instance.ID, true);
        }

        /// <summary>
        /// Does nothing if a rule with this name already exists, so adding the same connection
        /// twice gives one rule. Inserting at index 0 puts the new rule ahead of the existing
        /// rules.
        /// </summary>
        private void createInboundRoutingRule(OzC i)
        {
            string routeName = createRouteName(i);
            if (OzRoutingRuleManager.Instance.ContainsKey(routeName)) return;

            OzRoutingRule rule = new OzRoutingRule(routeName, i, OzAppSMSWall.Instance,
                                                   OzRoutingAction.Move, true, true);
            OzRoutingRuleManager.Instance.Insert(0, rule);
        }

        private void deleteInboundRoutingRule(OzC i)
        {
            string routeName = createRouteName(i);
            OzRoutingRuleManager.Instance.Remove(routeName);
        }

        /// <summary>
        /// Create and delete both build the name here from the connection ID, so they always refer
        /// to the same rule.
        /// </summary>
        private string createRouteName(OzC i)
        {
            return CyneTraStrings.ToFileName(CyneTraStrings.GetUsername(i.ID) + " to SMS Wall");
        }
    }
}

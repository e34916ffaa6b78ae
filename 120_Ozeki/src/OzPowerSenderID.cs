/*
 * Rewrites the sender address of outgoing messages and keeps matching inbound routes in the
 * routing table. Start registers an interceptor with the host's OzPowerMessaging power, which is
 * why that power is a dependency; each intercepted message keeps an already-listed sender or gets
 * a random configured address. Added and Updated events delete and rebuild the owner's auto routes
 * from the address list, Deleted only removes them, and Updated also restarts a running
 * interceptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzPowerSenderID", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Sender ID", ShortName = "Sender ID")]
    [OzA_Icon("OzIcon_social_media/005-contact.svg")]
    [OzA_Description("Change the Sender ID of a message before it is sent. For example set a custom phone number or alphanumeric string for SMS sender.")]
    public class OzPowerSenderID : OzPowerOfC
    {
        #region fields/properties
        /// <summary>
        /// Created lazily by the getter, so setting the property to null just makes the next read
        /// return fresh defaults.
        /// </summary>
        private OzConf_FromAddressToEngine _conf_FromAddressToEngine;
        /// <summary>
        /// Set only once Start gets past the empty-address check, and cleared by Stop; Stop uses it
        /// to know what to unregister.
        /// </summary>
        private OzMessageInterceptor messageInterceptor;

        [DataMember]
        [OzA_Form("SenderID")]
        public OzConf_FromAddressToEngine Conf_FromAddressToEngine
        { 
            get
            {
                return _conf_FromAddressToEngine ??
                     (_conf_FromAddressToEngine = new OzConf_FromAddressToEngine());
            }
            set { _conf_FromAddressToEngine = value; } }
        #endregion
        #region lifecycle
        public override void GetReadyForUpdate(OzUpdateEventType type)
        {
            // Update preparation runs through the same handler as update events, so routes and
            // interceptor are refreshed here too.
            HandleOnUpdated2(type);
        }
        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerMessaging) };
        }
        #endregion

        #region update
        /// <summary>
        /// Restart the interceptor when the configuration changed
        /// </summary>
        /// <param name="type"></param>
        private void updateInterceptorPreRouting(OzUpdateEventType type)
        {
            if (Owner == null) return; // If owner is null, we not able to register routing

            // Only a configuration change needs a restart; Added and Deleted events leave the
            // interceptor as it is.
            if (type != OzUpdateEventType.Updated) return;

            if (IsStarted() == false) return; //Not started - we have nothing to stop
            // Stop runs before Start, so the old interceptor is unregistered before a new one is
            // built from the current settings; Start registers nothing if the address text is now
            // empty.
            Stop();
            Start();
        }

        #endregion

        #region routing



        private bool preRouting(OzMessageDeliveryTask task)
        {
            replaceFromAddressIfConfigured(task.Message);
            // The message is changed in place, and the result is false whether or not a
            // replacement happened.
            return false;
        }



        /// <summary>
        /// If 'replaceFrom' is configured - replace 'from' value
        /// </summary>
        /// <param name="message"></param>
        private void replaceFromAddressIfConfigured(OzMessage message)
        {
            if (Conf_FromAddressToEngine == null) return;
            if (string.IsNullOrEmpty(Conf_FromAddressToEngine.ReplaceFromAddress)) return;
            List<string> addressList = GetAddressList();
            if (addressList.Count == 0) return;

            // A sender that exactly matches a configured entry is kept. For example, with
            // "+4411111111; +4422222222" a message from +4422222222 is left untouched.
            foreach (var x in addressList)
            {
                if (message.FromAddress == x)
                {
                    //Since the current address is in the list of allowed addresses - we do NOT replace it
                    return;
                }
            }

            // Otherwise one entry is picked at random. The check below turns an index equal to
            // Count into the last entry, keeping the lookup in range.
            int randomIndex = OzRandomProvider.Instance.GetNext(0, addressList.Count);
            if (randomIndex == addressList.Count)
            {
                //This should not happen - but anyway
                randomIndex = addressList.Count - 1;
            }

            string replaceFrom = addressList[randomIndex];
            message.FromAddress = replaceFrom;

        }

        public List<string> GetAddressList()
        {
            List<string> addressList = new List<string>();

            // Semicolons, commas and line breaks all separate entries. For example, "a; b,\r\n c"
            // splits into a, " b", two empty pieces and " c"; trimming and the empty check leave
            // [a, b, c].
            string[] parts = Conf_FromAddressToEngine.ReplaceFromAddress.Split(new char[] { ';', ',', '\r', '\n' });

            foreach (var x in parts)
            {
                string part = x.Trim();
                if (!string.IsNullOrEmpty(part))
                {
                    addressList.Add(part);
                }
            }
            return addressList;
        }

        #endregion

        #region from address
        protected override void Start()
        {
            // With no address text nothing is intercepted, so messages keep their original sender.
            if (string.IsNullOrEmpty(Conf_FromAddressToEngine.ReplaceFromAddress))
            {
                return;
            }
            #region pre

            messageInterceptor = new OzMessageInterceptor("OzPowerSenderID/PreRouting", (t) =>
            {
                return preRouting(t);
            });

            OzPowerMessaging power = PowerHost.GetPower<OzPowerMessaging>();
            // If the messaging power is missing, the interceptor is created but never registered.
            if (power == null) return;

            power.RegisterOutInterceptor(messageInterceptor);
             
            #endregion
        }

        /// <summary>
        /// Unregister interceptor
        /// </summary>
        protected override void Stop()
        {
            if (messageInterceptor == null) return;
             

            OzPowerMessaging power = PowerHost.GetPower<OzPowerMessaging>();
            if (power == null) return;

            power.UnregisterOutInterceptor(messageInterceptor);
             
            // Cleared so that a second Stop returns early.
            messageInterceptor = null;
        }
        #endregion

        #region on update - create routes
        protected override bool HandleOnUpdated2(OzUpdateEventType type)
        {


            updateRoutes(type);


            updateInterceptorPreRouting(type);

            return true;
        }




        private void updateRoutes(OzUpdateEventType type)
        {
            if (Owner == null) return;
            
            if (type == OzUpdateEventType.Deleted)
            {
                // A deleted power only removes its routes and creates none.
                deleteRoutes();
                return;
            }

            if(type == OzUpdateEventType.Added || type == OzUpdateEventType.Updated)
            {
                updateRoutes();
            }
        }

        private void updateRoutes()
        {
            //Delete all the routes that are auto-generated
            deleteRoutes();

            //Create routes
            createRoutes();
        }

        private void deleteRoutes()
        {
            //Remove routes that are created automatically
            List<OzRoutingRule> routesToDelete = findAutoRoutes();
            OzRoutingRuleManager.Instance.Remove(routesToDelete, true);

            //Also remove the default route - if we have one
            List<OzRoutingRule> routesToDelete2 = findDefaultRoute();
            OzRoutingRuleManager.Instance.Remove(routesToDelete2, true);
        }


        /// <summary>
        /// Create route prefix - so that we can recognize the route
        /// </summary>
        /// <returns></returns>
        private string createAutoRoutePrefix()
        {
            // Every auto route for one owner shares this prefix, which findAutoRoutes matches on.
            return "auto_" + CyneTraStrings.GetUsername(Owner.ID) + "_";
         }


        private string createDefaultRoutePrefix()
        {
            return "defin_" + CyneTraStrings.GetUsername(Owner.ID);
        }


        /// <summary>
        /// Find the 'auto' routes that were crated for this connection
        /// </summary>
        /// <returns></returns>
        private List<OzRoutingRule> findAutoRoutes()
        {
            string routePrefix = createAutoRoutePrefix();
            // Besides the prefix matches, any rule named "in_" followed by C.Name is collected and
            // deleted with them.
            List<OzRoutingRule> routesToDelete = OzRoutingRuleManager.Instance.Where(x => x.Name.StartsWith(routePrefix)).ToList();

            //Also add the default - if exists
            List<OzRoutingRule> defRoutes = OzRoutingRuleManager.Instance.Where(x => x.Name == "in_" + C.Name).ToList();

            if (defRoutes.Count > 0)
            {
                //Add to the list
                routesToDelete.AddRange(defRoutes);
            }

            return routesToDelete;

        }


        private List<OzRoutingRule> findDefaultRoute()
        {
            string routePrefix = createDefaultRoutePrefix();
            return OzRoutingRuleManager.Instance.Where(x => x.Name == routePrefix).ToList();

        }

        private void createRoutes()
        {

            if (Conf_FromAddressToEngine == null) return;
            // With SetupRouting off, the routes were already deleted in updateRoutes, so none
            // remain.
            if (Conf_FromAddressToEngine.SetupRouting == false) return; //Routing is not needed
            List<string> addressList = GetAddressList();
            if (addressList.Count == 0)
            {
                return; //Nothing to do 
            }

            string routePrefix = createAutoRoutePrefix();

            //Create a route for each number
            foreach (var x in addressList)
            {
                createRoute(routePrefix, x);
            }
        }

        private void createRoute(string routePrefix, string address)
        {
            //Route 
            string phonestr = CyneTraStrings.ToPhoneNumber(address);
            string phone1 = phonestr.Replace("+", "");

            // The owner's auto prefix is joined to the ToPhoneNumber form of the address with plus
            // signs removed, so findAutoRoutes can find the rule again.
            string routeName = routePrefix + phone1;

            OzRoutingRule rule = new OzRoutingRule();
            rule.Name = routeName;
            rule.SrcID = "Any@localhost";
            // Messages from any source that are addressed to a configured address go to the owner.
            rule.DestID = Owner.ID;

            OzRoutingCondition_To condition = new OzRoutingCondition_To();
            condition.ToPattern = address;
            rule.ConditionManager.Clear();
            rule.ConditionManager.Add(condition);

            rule.ModifierManager.Clear();
            rule.RoutingAction = OzRoutingAction.Move;
            // Inserted at position 0, ahead of existing rules; with several addresses, the last
            // one created ends up first.
            OzRoutingRuleManager.Instance.Insert(0, rule);
        }

        #endregion
    }
}

/*
 * Registers the P2P module's types, powers and features with the host framework when the loader's
 * stages are invoked. CreateTypes grants messaging-API powers to a type found by name and
 * withholds two powers from guests. It also fills the type selectors for chat powers, chat
 * services and chat users, and connects the P2P feature to the local station and link aggregator.
 * CreateFeatures then adds the P2P and file-exchange features. The static helpers let other code
 * grant user powers once, or grant messaging powers to any connection type, including connections
 * that already exist.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    public class Loader_P2P : Ozeki.OzLoader
    {
        /// <summary>
        /// Process-wide flag, so only the first call to CreatePowersForUser registers anything.
        /// </summary>
        static private bool _userPowersCreated = false;

        public override void CreateTypes(object context)
        {
            // If no type with this name can be found, nothing is registered and loading continues.
            createPowersForMessagingAPI("OzC_InstallHelper");

            // Guests are excluded from the account and conversation-host powers.
            excludePowersForUserGuset();

            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerFriendManagement));
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerDevices));
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerChat_Sign));

            // Chat services are resolved through their own selector, and the tunnel listener is
            // registered as one of the candidates.
            OzEntityDescription<OzC_ChatService>.Get.TypeSelector = typeof(OzTypeSelector_ChatService);
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzTunnelListener));
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzC_ChatService));

            OzEntityDescription<OzChatUserBase>.Get.TypeSelector = typeof(OzTypeSelector_ChatUserBase);
            OzTypeSelector_Reg<OzChatUserBase>.RegisterType(typeof(OzUser));
            OzTypeSelector_Reg<OzChatUserBase>.RegisterType(typeof(OzC_ChatService));

            // Chat clients are kept out of the multi-checkbox connection filter.
            OzGPC_ConnectionFilterMultiCheckbox<OzC, string>
                .RegisterExclude(typeof(OzChatClient));

            // The P2P feature reaches other stations through the local station and learns link
            // availability from the link aggregator singleton.
            OzFeatureP2P.S2S_Layer = OzLocalStation.Instance;
            OzFeatureP2P.S2S_LinkAvailability = OzLinkAggregator.Instance;
        }
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureP2P.Instance);
            OzFeatureManager.Instance.Add(OzFeatureP2PFileExchangeClient.Instance);
        }

        public override void CreateApps(object context)
        {
        }

        /// <summary>
        /// Later calls return at once, so repeated callers do not register the user powers again.
        /// </summary>
        public static void CreatePowersForUser()
        {
            if (_userPowersCreated) return;
            _userPowersCreated = true;

            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerAccount), OzPowerRegistrationMode.Forced);
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerAccount), OzPowerRegistrationMode.Forced);
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerChat_ConversationHost), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerChat_ForwardIn), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerRemoteFriends), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUserAdmin), typeof(OzPowerChat_ForwardIn), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUserAdmin), typeof(OzPowerChat_ConversationHost), OzPowerRegistrationMode.Default);
        }
        public void createPowersForMessagingAPI(string typeName)
        {
            // Instance entry point that resolves a type by name, for callers that have no Type
            // reference.
            Type t = OzReflection.FindTypeByName(typeName);
            if (t == null) return;
            CreatePowersForMessagingAPI(t);
        }
        /// <summary>
        /// The three powers use Forced registration, and connections that already exist are then
        /// backfilled because the registration only covers the type.
        /// </summary>
        public static void CreatePowersForMessagingAPI(Type t)
        {
            if (t == null) return;

            OzPowerHost.PowerRegistrationForType(t, typeof(OzPowerAccount), OzPowerRegistrationMode.Forced);
            OzPowerHost.PowerRegistrationForType(t, typeof(OzPowerChat_ForwardOutToNetwork), OzPowerRegistrationMode.Forced);
            OzPowerHost.PowerRegistrationForType(t, typeof(OzPowerRemoteFriends), OzPowerRegistrationMode.Forced);

            createPowersForExistingConnections(t);
        }

        /// <summary>
        /// IsAssignableFrom also matches subclasses of t, so derived connection types receive the
        /// powers too.
        /// </summary>
        private static void createPowersForExistingConnections(Type t)
        {
            // query now needs to run, because it may cause events on creating powers
            // so we need to run it without iterator
            var list = OzConnectionManager.Instance.Select().Where(x => t.IsAssignableFrom(x.GetType())).Query();

            foreach (var i in list)
            {
                // Each power is created only if it is missing, so running this again adds nothing
                // twice.
                if (!i.PowerHost.HasPower<OzPowerAccount>())
                    i.PowerHost.CreatePower<OzPowerAccount>();

                if (!i.PowerHost.HasPower<OzPowerChat_ForwardOutToNetwork>())
                    i.PowerHost.CreatePower<OzPowerChat_ForwardOutToNetwork>();

                if (!i.PowerHost.HasPower<OzPowerRemoteFriends>())
                    i.PowerHost.CreatePower<OzPowerRemoteFriends>();
            }
        }

        private void excludePowersForUserGuset()
        {
            Ozeki.OzPowerHost.PowerExclusionForType(typeof(OzUserGuest), typeof(OzPowerAccount), OzPowerRegistrationMode.Default);
            Ozeki.OzPowerHost.PowerExclusionForType(typeof(OzUserGuest), typeof(OzPowerChat_ConversationHost), OzPowerRegistrationMode.Default);
        }
    }
}

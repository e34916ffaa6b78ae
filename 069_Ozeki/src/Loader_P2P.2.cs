/*
 * Sets up the P2P chat module. The host calls CreateTypes, CreateFeatures and CreateApps, and none
 * of them reads the context object. CreateTypes gives the account and remote-friend powers to a
 * messaging type that it looks up by name. It also bars some powers from OzUserGuest, and
 * registers chat powers and entity types with the type selectors. CreatePowersForUser is a static,
 * run-once registration of per-user powers, guarded by a static flag. CreatePowersForMessagingAPI
 * registers the powers on a type, then adds the same powers to any connection already in the
 * connection manager that lacks them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    public class Loader_P2P : OzLoader
    {
        /// <summary>
        /// Set on the first CreatePowersForUser call and never cleared in this code, so later calls
        /// return at once without registering again.
        /// </summary>
        private static bool _userPowersCreated;
        public override void CreateTypes(object context)
        {
            // The type is looked up by name at runtime. If no type of that name is found, nothing
            // is registered and loading carries on.
            createPowersForMessagingAPI("OzC_InstallHelper");

            // OzUserGuest is excluded, in default mode, from both the account power and the
            // conversation host.
            excludePowersForUserGuset();

            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerFriendManagement));
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerDevices));

            //Sign and Verify
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerChat_Sign));

            // OzC_Chat is a choice under OzC_Messaging. Choices among its own subtypes go through
            // the selector type set on its entity description.
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzC_Chat));
            OzEntityDescription<OzC_Chat>.Get.TypeSelector =
                typeof(OzTypeSelector_C_Messaging_Chat);

            // OzC_ChatAccount is registered under three bases (OzC_Chat, IOzChatAccount,
            // IOzSMSNetConnection), so it can be chosen wherever any of them is requested.
            OzTypeSelector_Reg<OzC_Chat>.RegisterType(typeof(OzC_ChatAccount));
            OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_ChatAccount));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_ChatAccount));

            // Chat users follow the same pattern: a selector type is set first, then OzUser and
            // OzC_ChatService are registered as the choices.
            OzEntityDescription<OzChatUserBase>.Get.TypeSelector =
                typeof(OzTypeSelector_ChatUserBase);
            OzTypeSelector_Reg<OzChatUserBase>.RegisterType(typeof(OzUser));
            OzTypeSelector_Reg<OzChatUserBase>.RegisterType(typeof(OzC_ChatService));
        }
        public override void CreateFeatures(object context)
        {
            // OzPowerAccount attaches only once OzFeatureP2P reports that its services have
            // started, so this registration is what lets accounts go live.
            OzFeatureManager.Instance.Add(OzFeatureP2P.Instance);
            OzFeatureManager.Instance.Add(OzFeatureP2PFileExchangeServer.Instance);
        }
        public override void CreateApps(object context)
        {

        }
        /// <summary>
        /// OzUser gets the account power in forced mode, plus conversation host, forward-in and
        /// remote friends. OzUserAdmin gets forward-in and conversation host.
        /// </summary>
        public static void CreatePowersForUser()
        {
            if (_userPowersCreated)
            {
                return;
            }
            _userPowersCreated = true;
            OzPowerHost.PowerRegistrationForType(
                typeof(OzUser),
                typeof(OzPowerAccount),
                OzPowerRegistrationMode.Forced
            );
            OzPowerHost.PowerRegistrationForType(
                typeof(OzUser),
                typeof(OzPowerAccount),
                OzPowerRegistrationMode.Forced
            );

            OzPowerHost.PowerRegistrationForType(
                typeof(OzUser),
                typeof(OzPowerChat_ConversationHost),
                OzPowerRegistrationMode.Default
            );

            OzPowerHost.PowerRegistrationForType(
                typeof(OzUser),
                typeof(OzPowerChat_ForwardIn),
                OzPowerRegistrationMode.Default);

            OzPowerHost.PowerRegistrationForType(
                typeof(OzUser), typeof(OzPowerRemoteFriends),
                OzPowerRegistrationMode.Default);

            OzPowerHost.PowerRegistrationForType(
                typeof(OzUserAdmin),
                typeof(OzPowerChat_ForwardIn),
                OzPowerRegistrationMode.Default
            );

            OzPowerHost.PowerRegistrationForType(
                typeof(OzUserAdmin),
                typeof(OzPowerChat_ConversationHost),
                OzPowerRegistrationMode.Default
            );
        }
        /// <summary>
        /// Instance entry point used by CreateTypes. A type name that cannot be resolved is ignored
        /// without error.
        /// </summary>
        public void createPowersForMessagingAPI(string typeName)
        {
            Type t = OzReflection.FindTypeByName(typeName);
            if (t == null)
            {
                return;
            }
            CreatePowersForMessagingAPI(t);
        }
        /// <summary>
        /// Forces both powers on type t and on existing connections of t or its subtypes. A null
        /// type returns before anything is registered.
        /// </summary>
        public static void CreatePowersForMessagingAPI(Type t)
        {
            if (t == null)
            {
                return;
            }
            OzPowerHost.PowerRegistrationForType(
                t,
                typeof(OzPowerAccount),
                OzPowerRegistrationMode.Forced
            );
            OzPowerHost.PowerRegistrationForType(
                t,
                typeof(OzPowerRemoteFriends),
                OzPowerRegistrationMode.Forced);
            // Runs after the registrations so that connections which already exist are brought in
            // line with them.
            createPowersForExistingConnections(t);
        }

        private static void createPowersForExistingConnections(Type t)
        {
            // IsAssignableFrom matches t itself and any subtype. The HasPower checks keep a
            // repeated call from creating a second copy of either power.
            foreach (OzC c in OzConnectionManager.Instance.Select().Where(x => t.IsAssignableFrom(x.GetType())).Query())
            {
                if (!c.PowerHost.HasPower<OzPowerAccount>())
                {
                    c.PowerHost.CreatePower<OzPowerAccount>();
                }

                if (!c.PowerHost.HasPower<OzPowerRemoteFriends>())
                {
                    c.PowerHost.CreatePower<OzPowerRemoteFriends>();
                }

            }
        }

        private void excludePowersForUserGuset()
        {
            OzPowerHost.PowerExclusionForType(typeof(OzUserGuest), typeof(OzPowerAccount), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerExclusionForType(
                typeof(OzUserGuest),
                typeof(OzPowerChat_ConversationHost),
                OzPowerRegistrationMode.Default
            );
        }
    }
}

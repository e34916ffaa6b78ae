/*
 * Provides the lazily created e-mail chat feature. It registers the chat forwarding power and the
 * three mail-client types under the chat mail service, and registers that service as a messaging
 * type and a chat-user type. It depends on the communication, e-mail and P2P features. Its
 * initialize, start, stop and sitemap hooks do no work.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("E-mail chat")]
    public class OzFeatureEmailChat : OzFeature
    {
        protected override void DoInitialize() { }

        private static OzFeatureEmailChat _instance;


        protected override void DoAddSitemapNodes()
        {
            SetupRedirections();
        }

        private void SetupRedirections()
        {
        }

        private static readonly object _sync = new object();
        /// <summary>
        /// Double-checked locking: the first check skips the lock once the instance exists, and the
        /// second check inside the lock stops two threads from each creating one.
        /// </summary>
        public static OzFeatureEmailChat Instance
		{
			get
			{
				if (_instance != null) return _instance;
				lock (_sync)
				{
					if (_instance != null) return _instance;

					_instance = new OzFeatureEmailChat();
					return _instance;
				}
			}
		}

        protected OzFeatureEmailChat() { }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerChat_ForwardOutToNetwork_EmailChat));
            OzEntityDescription<OzChatMailService>.Get.TypeSelector = typeof(OzTypeSelector_ChatMailService);
            OzTypeSelector_Reg<OzChatMailService>.RegisterType(typeof(OzC_ChatMail_IMAP));
            OzTypeSelector_Reg<OzChatMailService>.RegisterType(typeof(OzC_ChatMail_POP3));
            OzTypeSelector_Reg<OzChatMailService>.RegisterType(typeof(OzC_ChatMail_Gmail));
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzChatMailService));
            OzTypeSelector_Reg<OzChatUserBase>.RegisterType(typeof(OzChatMailService));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] {
                OzFeatureCommunication.Instance,
                OzFeatureEmail.Instance,
                OzFeatureP2P.Instance,
            };
        }

        protected override void DoStart() { }
        protected override void DoStop() { }
    }
}

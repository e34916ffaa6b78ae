using System.Net.Sockets;
using Ozeki.Common;
using Ozeki.Ext.AI;
using Ozeki.Gui.Types;

namespace Ozeki
{
    /// <summary>
    /// The feature that registers the database chat bot types available on Windows.
    /// </summary>
    [OzA_NiceTypeName("AIDatabaseWindows")]
    public class OzFeatureAIDatabaseWindows : OzFeature
    {
        /// <summary>
        /// Lock object used only to guard the first creation of the shared instance.
        /// </summary>
        private static readonly object _sync = new object();
        private static OzFeatureAIDatabaseWindows _instance;

        /// <summary>
        /// The single instance of the feature.
        /// </summary>
        public static OzFeatureAIDatabaseWindows Instance
        {
            get
            {
                // Fast path that takes no lock once the instance exists.
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    // Checked again under the lock because another thread may have created the
                    // instance while this one was waiting, and that instance must not be replaced.
                    if (_instance != null)
                        return _instance;
                    _instance = new OzFeatureAIDatabaseWindows();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Creates the feature.
        /// </summary>
        protected OzFeatureAIDatabaseWindows()
        {
        }

        /// <summary>
        /// DoInitialize is called when the feature is initialized.
        /// </summary>
        /// <remarks>
        /// The method is called after all managers are created.
        /// </remarks>
        protected override void DoInitialize()
        {
        }

        /// <summary>
        /// DoRegisterTypes is called when the feature is registering its types.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            // Types are registered here rather than in DoInitialize, which runs only after all
            // managers have been created.
            registerChatBotTypes();
        }

        private void registerChatBotTypes()
        {
            // The base database bot type is first registered as a chat bot, so it can be offered
            // among the chat bot types before its own subtypes are added.
            OzTypeSelector_Reg<OzC_ChatBot>.RegisterType(typeof(OzC_ChatBotAI_Database));
            // register the preferred type selector for database chat bots
            OzEntityDescription.Create(typeof(OzC_ChatBotAI_Database)).TypeSelector = typeof(OzTypeSelector_ChatBot_Database);

            // The concrete connection types are registered under the database bot base type, not
            // directly under the chat bot type, so they are picked through the database type
            // selector set above.
            OzTypeSelector_Reg<OzC_ChatBotAI_Database>.RegisterType(typeof(OzC_ChatBotAI_Database_OLEDB));
            OzTypeSelector_Reg<OzC_ChatBotAI_Database>.RegisterType(typeof(OzC_ChatBotAI_Database_SQLAnywhere));
            OzTypeSelector_Reg<OzC_ChatBotAI_Database>.RegisterType(typeof(OzC_ChatBotAI_Database_SQLServer));
            OzTypeSelector_Reg<OzC_ChatBotAI_Database>.RegisterType(typeof(OzC_ChatBotAI_Database_SQLExpress));
            OzTypeSelector_Reg<OzC_ChatBotAI_Database>.RegisterType(typeof(OzC_ChatBotAI_Database_MSAccess));
        }

        /// <summary>
        /// DoGetDependencies returns the features that this feature depends on.
        /// </summary>
        /// <returns>
        /// The features that this feature depends on.
        /// </returns>
        protected override OzFeature[] DoGetDependencies()
        {
            // These features are listed as dependencies, so the communication, background, AI and
            // AI database features are required for this one.
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBackground.Instance, OzFeatureAI.Instance, OzFeatureAIDatabase.Instance };
        }

        /// <summary>
        /// DoStart is called when the feature is started.
        /// </summary>
        protected override void DoStart()
        {
        }
    }
}

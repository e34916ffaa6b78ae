/*
 * Feature singleton that registers the What is bot as a chat bot, an AI application and an SMS
 * application, and names the AI feature as its only dependency. The loader adds its Instance to
 * the feature manager.
 */
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("AI prompts")]
    public class OzFeatureAIPrompts : OzFeature
    {
        #region Singleton pattern
        private static readonly object _sync = new object();
        private static OzFeatureAIPrompts _instance;
        #endregion

        protected override void DoInitialize() 
        {            
            // No initialization is needed inside this feature.
        }

        protected override void DoRegisterTypes()
        {
            //Register chat bot
            OzTypeSelector_Reg<OzC_ChatBot>.RegisterType(typeof(OzC_ChatBotAI_WhatIs));

			//AI Chat setting for AI server
			OzTypeSelector_Reg<IOzAIApplication>.RegisterType(typeof(OzC_ChatBotAI_WhatIs));

			//Chat for SMS server
			OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_ChatBotAI_WhatIs));
		}

		protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureAI.Instance,
            };
        }

        //====================================
        #region Singleton pattern

        public static OzFeatureAIPrompts Instance
        {
            // Double-checked locking: the check outside the lock skips locking once the instance
            // exists, and the second check inside the lock stops two threads that both saw null
            // from creating two instances.
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureAIPrompts();

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Protected, so outside code gets the instance only through Instance.
        /// </summary>
        protected OzFeatureAIPrompts()
        {
        }

        #endregion
    }
}

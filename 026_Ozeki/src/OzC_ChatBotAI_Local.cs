/*
 * Chat bot that replies through a locally loaded GGUF model. The serialized GGUFAIModel property
 * is exposed through the AIModel override, and the StartModel and StopModel hooks act on that same
 * object. The bot also adds an admin-only Model tab that shows the model's log.
 */
using Ozeki.Ext.AI;
using Ozeki.GGUF.AI;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("AI Chat with Local Model", ShortName = "Local model")]
    [OzA_Icon("OzIcon_social_media/038-chat.svg")]
    [OzA_Description("This AI bot is able to create a reply by passing a prompt to a local AI model. It can also maintain a chat history of the conversation to improve the accuracy of the responses you get from the AI model. You can load GGUF AI model files directly into this chatbot.", DescriptionTitle = "Chat bots", Order = 5)]
    [DataContract(Namespace = "Ozeki", Name = "OzC_ChatBotAI_Local")]
    public class OzC_ChatBotAI_Local : OzC_ChatBotAI_Chat
    {
        public const string Icon = "OzIcon_social_media/038-chat.svg";

        [DataMember]
        [OzA_Form("AIModel")]
        public OzAIModel_GGUF_Embedded GGUFAIModel { get; set; }

        /// <summary>
        /// The setter discards what it is given, so AIModel is a read-only view of GGUFAIModel.
        /// Replacing the model has to go through the serialized GGUFAIModel property.
        /// </summary>
        [OzA_Form("AIModel", Visibility = OzVisibility.Visible)]
        public override OzAIModel AIModel { get => GGUFAIModel; set { } }

        public override string CreateName(Type t)
        {
            // Passes this instance and the "AI_Local" prefix to the shared name maker.
            return OzManagedItem_NameMaker.CreateNameByTypeAllowPreference(t, this, "AI_Local");
        }

        protected override bool StartModel(out string errorMessage)
        {
            // Both the boolean result and errorMessage come straight from the model's StartTest
            // call.
            return AIModel.StartTest(out errorMessage);
        }

        protected override void StopModel()
        {
            AIModel.Stop();
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }

        public override void createTabAIModel(List<OzProvidedTabPage> tabs)
        {
            // The viewer reads the log source owned by the model itself, so it only shows entries
            // that this bot's model writes.
            OzGPC_Logviewer logviewer = new OzGPC_Logviewer(AIModel.LogSource, 500);

            OzProvidedTabPage modelLogTabpage = new OzProvidedTabPage("Model", logviewer, "OzIcon_social_media/023-brainstorming.svg", OzVisibility.AdminOnly, "OzPurpleControlButton OzControlButton", false);
            modelLogTabpage.Order = 900;
            tabs.Add(modelLogTabpage);
        }
    }
}

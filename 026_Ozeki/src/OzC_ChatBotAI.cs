using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A chat bot that answers with an AI model. A message routed to the bot is passed to the
    /// model (with the system prompt and the earlier messages of the same sender, if the bot
    /// keeps chat history) and the model's reply is sent back to the sender. The requests are
    /// served one after the other on the computation thread.
    /// </summary>
    [OzA_NiceTypeName("AI chat bot", Plural = "AI chat bots")]
    [OzA_Icon("OzIcon_social_media/038-chat.svg")]
    [OzA_Description("An AI chat bot answers messages with the help of an AI model.")]
    [DataContract(Name = "OzC_ChatBotAI", Namespace = "Ozeki")]
    public class OzC_ChatBotAI : OzC_ChatBot, IOzAIApplication
    {
        /// <summary>
        /// The name of the model in the model manager.
        /// </summary>
        [DataMember]
        private string _aiModelName;

        [OzA_Form("AIModel", Label = "AI model", GroupBox = "AI model", TabPage = "General", Order = 60,
            Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>),
            Description = "Use the following AI model to generate the replies.")]
        public virtual OzAIModel AIModel
        {
            get
            {
                if (string.IsNullOrEmpty(_aiModelName))
                    return null;
                return OzAIModelManager.Instance.Select().Where(x => x.Name == _aiModelName).First();
            }
            set { _aiModelName = value?.Name; }
        }

        [DataMember]
        [OzA_Form("SystemPrompt", Label = "System prompt", GroupBox = "Prompt", TabPage = "AI", Order = 70,
            Type = typeof(OzGPC_TextArea_3Lines), LabelPosition = OzA.LabelPosition.Above,
            Description = "The instructions given to the model at the start of each chat.")]
        public string SystemPrompt { get; set; }

        [DataMember]
        [OzA_Form("PatienceMessage", Label = "Patience message", GroupBox = "Prompt", TabPage = "AI", Order = 72,
            Type = typeof(OzGPC_TextArea_3Lines), LabelPosition = OzA.LabelPosition.Above,
            Description = "Sent before the reply while the model works. {prompt} stands for the question.")]
        public string PatienceMessage { get; set; }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            _chatHistories ??= new ConcurrentDictionary<string, OzChatHistory>();
            if (createAction == OzCreateAction.Created && SystemPrompt == null)
                SystemPrompt = "You are a helpful assistant.";
            if (string.IsNullOrEmpty(PatienceMessage))
                PatienceMessage = "Please wait, the reply is being generated.";
        }

        #region Settings of the bot kind

        protected virtual bool UseChatHistory()
        {
            return AIModel == null || AIModel.UseChatHistory();
        }

        protected virtual bool UsePatienceMessage()
        {
            return false;
        }

        protected virtual bool UseSystemPrompt()
        {
            return AIModel == null || AIModel.UseSystemPrompt();
        }

        /// <summary>
        /// A bot kind that needs a given creativity returns true with it; by default the model's
        /// own setting is used.
        /// </summary>
        protected virtual bool UseTemperature(out float temperature)
        {
            temperature = -1;
            return false;
        }

        /// <summary>
        /// Shorter questions are answered with a request for a longer one.
        /// </summary>
        protected virtual int GetMinPromptCharCount()
        {
            return 1;
        }

        /// <summary>
        /// The text passed to the model for the user's text.
        /// </summary>
        protected virtual string UpdatePrompt(string prompt)
        {
            return prompt;
        }

        #endregion

        #region Model start / stop

        /// <summary>
        /// Loads the model when the bot connects, so that a model that cannot be loaded shows in
        /// the bot's log at once.
        /// </summary>
        protected virtual bool StartModel(out string errorMessage)
        {
            var model = AIModel;
            if (model == null)
            {
                errorMessage = "No AI model is selected.";
                return false;
            }
            return model.Start(out errorMessage);
        }

        /// <summary>
        /// The selected model may serve other bots too, so it stays loaded.
        /// </summary>
        protected virtual void StopModel()
        {
        }

        protected override void PerformConnect()
        {
            base.PerformConnect();
            OzFeatureBackground.Instance.Run("OzC_ChatBotAI/StartModel", OzJobClass.Computation, () =>
            {
                if (!StartModel(out string error))
                    OzLogger.Log(LogSource, LogLevel.Warning, "The AI model could not be started. " + error);
            });
        }

        protected override void PerformDisconnect()
        {
            StopModel();
            base.PerformDisconnect();
        }

        #endregion

        #region Messages

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task == null || task.Message == null)
                return OzProcResult.Ignored;

            OzMessage message = task.Message;
            OzFeatureBackground.Instance.Run("OzC_ChatBotAI/In", OzJobClass.Computation, () => processMessage(message));
            return OzProcResult.Accepted;
        }

        private void processMessage(OzMessage message)
        {
            string text = (message.Text ?? "").Trim();
            OzLogger.Log(LogSource, LogLevel.Info, "Question from " + message.FromAddress + ": " + text);

            if (text.Length < GetMinPromptCharCount())
            {
                Out(CreateReplyMessage(message, "Please write a longer question."));
                return;
            }

            OzAIModel model = AIModel;
            if (model == null)
            {
                Out(CreateReplyMessage(message, "No AI model is selected for this chat bot."));
                return;
            }

            if (UsePatienceMessage() && !string.IsNullOrEmpty(PatienceMessage))
                Out(CreateReplyMessage(message, PatienceMessage.Replace("{prompt}", text)));

            if (UseTemperature(out float temperature) && model is IOzAITemperature t)
                t.SetTemperature(temperature);

            OzChatHistory history = UseChatHistory() ? getChatHistory(message.FromConnection, message.FromAddress) : new OzChatHistory();
            if (UseSystemPrompt() && history.Messages.Count == 0 && !string.IsNullOrEmpty(SystemPrompt))
                history.AddMessage(OzChatAuthorRole.System, SystemPrompt);

            OzMessage input = CreateReplyMessage(message, UpdatePrompt(text));
            input.FromConnection = message.FromConnection;
            input.FromAddress = message.FromAddress;
            input.ToConnection = ID;
            input.ToAddress = ID;
            input.Tags.AddTag(message.Tags.GetTagsCopy());

            OzMessage reply;
            string error;
            if (!model.In(input, history, out reply, out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Model returned error: " + error);
                if (reply == null || string.IsNullOrEmpty(reply.Text))
                    reply = CreateReplyMessage(message, error);
            }

            // The reply goes back from this bot to the sender of the question.
            OzMessage answer = CreateReplyMessage(message, reply.Text);
            answer.Tags.AddTag(OzTag.OriginalMessage, text);
            if (UseChatHistory())
                history.AddMessage(OzChatAuthorRole.User, input.Text);

            OzLogger.Log(LogSource, LogLevel.Info, "Reply to " + message.FromAddress + ": " + answer.Text);
            Out_AndAddToChatHistory(answer);
        }

        /// <summary>
        /// Sends the reply, and records it in the chat history of its recipient when the bot
        /// keeps chat history.
        /// </summary>
        protected virtual void Out_AndAddToChatHistory(OzMessage msg)
        {
            if (UseChatHistory())
                getChatHistory(msg.ToConnection, msg.ToAddress).AddMessage(OzChatAuthorRole.Assistant, msg.Text);
            Out(msg);
        }

        /// <summary>
        /// Sends a message from this bot.
        /// </summary>
        protected virtual void Out(OzMessage msg)
        {
            if (msg == null)
                return;
            msg.FromConnection = ID;
            if (string.IsNullOrEmpty(msg.FromAddress))
                msg.FromAddress = ID;
            Msg.Out(msg);
        }

        /// <summary>
        /// A message from this bot to the sender of the given message.
        /// </summary>
        protected OzMessage CreateReplyMessage(OzMessage receivedMessage, string text)
        {
            return new OzMessage(ID, ID, receivedMessage.FromConnection, receivedMessage.FromAddress, text);
        }

        // A bot read back from its file is not constructed: PerformInitLoadedOrCreated makes the table.
        private ConcurrentDictionary<string, OzChatHistory> _chatHistories = new ConcurrentDictionary<string, OzChatHistory>();

        private OzChatHistory getChatHistory(string connection, string address)
        {
            string key = (connection ?? "") + "/" + (address ?? "");
            return _chatHistories.GetOrAdd(key, k => new OzChatHistory(address));
        }

        #endregion

        #region Tabs

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = base.GetTabs(r);
            createTabAIModel(tabs);
            return tabs;
        }

        /// <summary>
        /// Bot kinds add a tab about their model here.
        /// </summary>
        public virtual void createTabAIModel(List<OzProvidedTabPage> tabs)
        {
        }

        #endregion
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An AI model kept by the model manager. A model is loaded by Start and released by Stop;
    /// In passes a message (with the chat history) to the model and returns its reply. Subclasses
    /// load their kind of model in PerformStart and answer in InSafe.
    /// </summary>
    [OzA_NiceTypeName("AI model", Plural = "AI models")]
    [OzA_Icon("OzIcon_manufacturing/040-manufacturing.svg")]
    [OzA_Description("An AI model turns an input into an output with a neural network.")]
    [DataContract(Name = "OzAIModel", Namespace = "Ozeki")]
    public class OzAIModel : OzManagedItemWithDetails, IOzLogSource, IOzConfigProvider, IOzTabpageProvider
    {
        [DataMember]
        [OzA_ComboOption]
        [OzA_List("Name", Order = 10)]
        [OzA_Form("Name", Label = "Name", Order = 1, TabPage = "General", GroupBox = "Identification", Description = "Please provide a unique name for this model.")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [OzA_List("Type", Order = 20)]
        public string ModelTypeInfo
        {
            get { return EntityDescription.NiceTypeName; }
        }

        [OzA_List("Description", Type = typeof(OzGPC_Label), Order = 30)]
        public string Description
        {
            get { return GetDescription(); }
        }

        /// <summary>
        /// The text shown about the model in lists and previews; the type's name by default.
        /// </summary>
        protected virtual string GetDescription()
        {
            return EntityDescription.NiceTypeName;
        }

        #region Log

        private OzLogConsumer _logConsumer;
        private string _logFileName;

        public OzLogSource LogSource
        {
            get
            {
                // A model created from the form gets its name after it is made; the log follows
                // the name it has now.
                if (M.LogSource == null || _logSourceName != Name)
                    createLogSource();
                return M.LogSource;
            }
        }

        /// <summary>
        /// Each model logs to its own file, AIModels/&lt;name&gt;.txt, kept out of the system log.
        /// </summary>
        private string _logSourceName;

        private void createLogSource()
        {
            _logSourceName = Name;
            M.LogSource = OzLogSource.Create("AIModel_" + Name);
            string fileName = Path.Combine("AIModels", Name.ToFileName() + ".txt");
            if (_logFileName == fileName)
                return;

            _logFileName = fileName;
            _logConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig(fileName));
            OzSystemLogger.RegisterLogConsumer(M.LogSource, _logConsumer);
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
        }

        #endregion

        #region Create

        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            _startLock ??= new object();
            createLogSource();
            InitLoadedOrCreated2(createAction);
        }

        /// <summary>
        /// Subclasses set their defaults here (on Created) and check loaded settings.
        /// </summary>
        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// A rename moves the log to the file of the new name.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            createLogSource();
            return base.HandleOnUpdated(type);
        }

        #endregion

        #region Model description

        /// <summary>
        /// The settings of the model as name/value pairs (for copying a model's setup).
        /// </summary>
        public virtual Dictionary<string, string> GetModelDescription()
        {
            return new Dictionary<string, string>();
        }

        public virtual void SetModelDescription(Dictionary<string, string> description)
        {
        }

        #endregion

        #region Behaviour switches

        /// <summary>
        /// True for models that run on the GPU: their requests are served one at a time.
        /// </summary>
        public virtual bool UseGPU()
        {
            return false;
        }

        /// <summary>
        /// True if a failed request is tried once more.
        /// </summary>
        protected virtual bool AllowSecondTry()
        {
            return false;
        }

        /// <summary>
        /// Whether a bot using this model sends the earlier messages of the chat with a question.
        /// </summary>
        public virtual bool UseChatHistory()
        {
            return true;
        }

        /// <summary>
        /// Whether a bot using this model tells the user to wait before the reply.
        /// </summary>
        public virtual bool UsePatienceMessage()
        {
            return true;
        }

        /// <summary>
        /// Whether a bot using this model starts the chat with its system prompt.
        /// </summary>
        public virtual bool UseSystemPrompt()
        {
            return true;
        }

        #endregion

        #region Start / Stop

        // A model read back from its file is not constructed: InitLoadedOrCreated makes the lock.
        private object _startLock = new object();

        public bool IsStarted { get; private set; }

        [OzA_Details_ControlTable("State", Section = "State", Order = 1)]
        public string StateInfo
        {
            get { return IsStarted ? "Loaded" : "Not loaded"; }
        }

        /// <summary>
        /// Loads the model unless it is loaded. Returns false with the reason when it cannot be
        /// loaded; a failed start is tried again by the next call.
        /// </summary>
        public bool Start(out string errorMessage)
        {
            lock (_startLock)
            {
                if (IsStarted)
                {
                    errorMessage = null;
                    return true;
                }

                bool ret;
                try
                {
                    ret = PerformStart(out errorMessage);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    ret = false;
                }

                if (!ret)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Model could not be started. " + errorMessage);
                    return false;
                }

                IsStarted = true;
                OzLogger.Log(LogSource, LogLevel.Info, "Model started.");
                CallOnPropertyChanged("lastAction", "Model loaded");
                return true;
            }
        }

        /// <summary>
        /// Starts the model for its first user (a chat bot that is being started), so that a model
        /// that cannot be loaded is reported at once.
        /// </summary>
        public bool StartTest(out string errorMessage)
        {
            return Start(out errorMessage);
        }

        public void Stop()
        {
            lock (_startLock)
            {
                if (!IsStarted)
                    return;

                try
                {
                    PerformStop();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Error while stopping model. " + ex.Message);
                }

                IsStarted = false;
                CallOnPropertyChanged("lastAction", "Model unloaded");
            }
        }

        protected virtual bool PerformStart(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        protected virtual void PerformStop()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Model stopped.");
        }

        private static readonly ConcurrentDictionary<string, object> _modelFileLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// One lock object per model file (by full path), so that two models do not load the same
        /// file at the same time.
        /// </summary>
        public static object GetModelFileLock(string path)
        {
            string key = path ?? string.Empty;
            try
            {
                if (key.Length > 0)
                    key = Path.GetFullPath(key);
            }
            catch
            {
            }
            return _modelFileLocks.GetOrAdd(key, _ => new object());
        }

        #endregion

        #region In

        /// <summary>
        /// Passes the message and the chat history to the model. On failure the reply is null or
        /// carries the error, and errorMessage tells what went wrong. Models that run on the GPU
        /// serve one request at a time.
        /// </summary>
        public bool In(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
        {
            if (chatHistory == null)
                chatHistory = new OzChatHistory();

            // A model that is not loaded yet is loaded by its first request (the AI phone's speech
            // models are not started by anything else); a failed load is logged by Start.
            Start(out _);

            if (!UseGPU())
                return inTries(input, chatHistory, out output, out errorMessage);

            lock (OzFeatureAI.Instance.GPULock)
            {
                OzLogger.Log(OzFeatureAI.Instance.LogSource, LogLevel.Info, "GPU allocated to " + Name);
                try
                {
                    return inTries(input, chatHistory, out output, out errorMessage);
                }
                finally
                {
                    OzLogger.Log(OzFeatureAI.Instance.LogSource, LogLevel.Info, "GPU released by " + Name);
                }
            }
        }

        private bool inTries(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
        {
            if (inOnce(input, chatHistory, out output, out errorMessage))
                return true;

            if (!AllowSecondTry())
                return false;

            OzLogger.Log(LogSource, LogLevel.Warning, "Trying again. " + errorMessage);
            return inOnce(input, chatHistory, out output, out errorMessage);
        }

        private bool inOnce(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
        {
            try
            {
                return InSafe(input, chatHistory, out output, out errorMessage);
            }
            catch (Exception ex)
            {
                output = null;
                errorMessage = "Model error. " + ex.Message;
                OzLogger.Log(LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }

        /// <summary>
        /// The model's own processing of one message; a plain model has none.
        /// </summary>
        protected virtual bool InSafe(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
        {
            output = null;
            errorMessage = "This model cannot process messages.";
            return false;
        }

        /// <summary>
        /// The reply goes back to where the message came from, with the model's text.
        /// </summary>
        protected OzMessage CreateReplyMessage(OzMessage receivedMessage, string text)
        {
            return new OzMessage()
            {
                FromConnection = receivedMessage.ToConnection,
                FromAddress = receivedMessage.ToAddress,
                ToConnection = receivedMessage.FromConnection,
                ToAddress = receivedMessage.FromAddress,
                Text = text
            };
        }

        /// <summary>
        /// The reply length a message asks for in its AI_MaxCompletionTokens tag; 0 if it asks for
        /// none (then the model's own limit applies).
        /// </summary>
        protected int GetMaxCompletionTokens(OzMessage message)
        {
            if (message == null)
                return 0;
            if (!message.Tags.TryGetTag(OzTag.AI_MAX_COMPLETION_TOKENS, out string value))
                return 0;
            if (!int.TryParse(value, out int tokens))
                return 0;
            return tokens;
        }

        #endregion

        #region Tabs

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();
            tabs.Add(OzGPC_EntityDetails.createTab_Configure(this));
            tabs.Add(OzGPC_EntityDetails.createTab_Events(this));
            if (OzFeatureAuthentication.Instance.IsAdmin(r.Session.UserID))
                tabs.Add(createTabUninstall());
            return tabs;
        }

        /// <summary>
        /// The Uninstall button asks for confirmation, then stops the model and removes it.
        /// </summary>
        public OzProvidedTabPage createTabUninstall()
        {
            var tab = new OzProvidedTabPage("Uninstall", new OzGPC_Null(), "OzIcon_Essentials/dislike-1.svg", OzVisibility.VisibleOnCondition, "OzRedControlButton OzControlButton", false)
            {
                RaiseButtonEvent = true,
                Order = 1001,
                TabVisible = OzVisibility.Hidden
            };
            tab.OnButtonClick += Uninstall_OnButtonClick;
            return tab;
        }

        private void Uninstall_OnButtonClick(object sender, OzAjaxUpdateArgs e)
        {
            if (e.RequestParameters.TryGetValue("confirmed", out string confirmed) && confirmed == "true")
            {
                uninstall(e.Response);
                return;
            }
            if (e.RequestParameters.TryGetValue("id", out string id))
            {
                e.Response.ExecuteInCurrentResponse(OzGPC_MessageBox.GetScriptOpenMessageBox_YesNo(
                    "Are you sure?",
                    "Are you sure you want to uninstall this model?",
                    $"clientAction('{id}', 'ca=OnClick&confirmed=true');",
                    "",
                    "Main"));
                return;
            }
            uninstall(e.Response);
        }

        private void uninstall(OzHttpResp resp)
        {
            Stop();
            OzAIModelManager.Instance.Remove(this);
            resp.NavigateTo("?a=Home");
        }

        #endregion
    }
}

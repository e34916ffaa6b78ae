using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Provides the GPC to the UI for <see cref="OzC_SpeechToText_Web"/>.
    /// </summary>
    [OzA_NiceTypeName("Speech to Text", ShortName = "Browser")]
    [OzA_Icon("Speech_to_Text_JS.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your Web Speech to Text Connection.")]
    [OzA_Description("Web Speech to Text connection allows using speech recognition from your browser window.")]
    [DataContract(Namespace = "Ozeki", Name = "OzC_SpeechToText_Web")]
    [OzA_Class(Singleton = true)]
    public class OzC_SpeechToText_Web : OzC_Chat, IBrowserConnection
    {
        /// <summary>
        /// Built on first use by DetectableWords and then reused.
        /// </summary>
        private OzItemManagerSelection<OzDetectableWord> _detectableWords;

        /// <summary>
        /// Sets the tab pages, that will populate in the UI
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = base.GetTabs(r);

            var detectableWordsTab = OzGPC_EntityDetails.createTab_ItemManager("Detectable words", DetectableWords);
            tabs.Add(detectableWordsTab);

            return tabs;
        }

        /// <inheritdoc/>
        public override OzConnectionMode ConnectionMode => OzConnectionMode.Listener;

        /// <summary>
        /// The configuration class that stores the Web Speech to Text connection specific configurations.
        /// It contains the parameters needed to start and maintain the browser side javascript.
        /// </summary>
        public OzConf_SpeechToText_Web Config
        {
            get => base.Config as OzConf_SpeechToText_Web;
            set => base.Config = value;
        }

        /// <inheritdoc/>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_SpeechToText_Web();
        }

        /// <summary>
        /// A selection storing all the defined detectable words for the Web Speech to Text connection. 
        /// A detectable word can contain one or more predefined words that are separated by a comma. 
        /// </summary>
        public OzItemManagerSelection<OzDetectableWord> DetectableWords
        {
            get
            {
                if (_detectableWords != null)
                {
                    return _detectableWords;
                }

                var manager = OzItemManagerWithInstance<OzDetectableWord>.Instance;
                _detectableWords = new OzItemManagerSelection<OzDetectableWord>(manager);

                // The persistent path includes the connection ID so each connection keeps its own
                // word list.
                string rootName = "DetectableWords_" + ID;
                string[] rootPath = { "Selections", rootName, "detectablewords_" };
                _detectableWords.MakePersistent(rootPath);

                return _detectableWords;
            }
        }

        /// <summary>
        /// Provides the GPC for the UI.
        /// </summary>
        public OzGPC GetGPC()
        {
            return new OzGPC_SpeechToText_Web(this);
        }

        /// <inheritdoc/>
        protected override void PerformConnect()
        {
            // Connecting with an empty grammar is refused, since there would be nothing to
            // recognise.
            List<string> grammar = GetGrammar();
            if (grammar.Count == 0)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "No words to detect! Please add some detectable words you wish to recognize.");
                CallOnDisconnected();
                return;
            }

            // Pluralises the log line, e.g. "Initialized with 1 word." versus "3 words."
            OzLogger.Log(LogSource, LogLevel.Info, $"Initialized with {grammar.Count} word{(grammar.Count == 1 ? "." : "s.")}");
            CallOnConnected();
        }

        /// <inheritdoc/>
        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        /// <summary>
        /// Event for word recognition
        /// </summary>
        public event EventHandler<OzSpeechDetectedArgs> OnWordRecognized;

        /// <summary>
        /// Event for grammar change 
        /// </summary>
        public event EventHandler<OzEventArgs<List<string>>> OnGrammarChanged;

        /// <summary>
        /// Calls the word recognition event which events the word and the confidence from the speech to text connection.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="confidence">Accuracy of the recognition.</param>
        public void CallOnWordRecognized(string word, double confidence)
        {
            OnWordRecognized.Raise(this, new OzSpeechDetectedArgs(word, confidence));
        }

        private void CallOnGrammarChanged(List<string> grammar)
        {
            OnGrammarChanged.Raise(this, new OzEventArgs<List<string>>(grammar));
        }

        /// <inheritdoc/>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Text is normalised before the handlers so commands and grammar words compare
            // case-insensitively.
            string text = task.Message.Text.ToLowerInvariant().Trim();

            // Subscription, help and system commands are tried in order and take precedence over
            // grammar updates.
            if (OzMH_SubscriptionHandler.In(this, task) == OzProcResult.Processed)
            {
                return OzProcResult.Processed;
            }

            if (OzMH_Help.In(this, text, task.Message) == OzProcResult.Processed)
            {
                return OzProcResult.Processed;
            }

            if (OzMH_SystemMessages.In(this, text, task.Message) == OzProcResult.Processed)
            {
                return OzProcResult.Processed;
            }

            // Any other non-empty user message replaces the grammar with its comma-separated
            // words, e.g. "yes, no" gives "yes" and "no".
            if (!string.IsNullOrEmpty(text) && !task.Message.IsSystemMessage())
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Message received, updating grammar...");

                // Empty entries from doubled commas are kept.
                var grammar = text.Split(',').Select(x => x.Trim()).ToList();
                CallOnGrammarChanged(grammar);
                return OzProcResult.Processed;
            }

            return base.In(task);
        }

        /// <summary>
        /// Sends a message to a chat connection that is connected with a specific user defined by the user id and the session id.
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="sessionID"></param>
        /// <param name="message"></param>
        private void Out_ToEngine(string userID, string sessionID, string message)
        {
            OzMessage outmessage = new OzMessage(ID, userID, string.Empty, string.Empty, message);
            outmessage.IsSubmitReportRequested = false;
            outmessage.IsDeliveryReportRequested = false;
            outmessage.Tags.AddTag("HttpSession", sessionID);

            // Through the chat connection's own path, which takes the To address of its Advanced tab.
            base.Out_ToEngine(outmessage);
        }

        /// <summary>
        /// Message recieved
        /// </summary>
        /// <param name="word">The detected word</param>
        /// <param name="confidence">The accuracy of the recognition</param>
        /// <param name="userID"></param>
        /// <param name="sessionID"></param>
        public void WordRecognized(string word, double confidence, string userID, string sessionID)
        {
            // Confidence in 0..1 becomes a whole percentage, e.g. 0.874 gives 87, compared with
            // the configured accuracy level.
            var accuracy = Math.Round(confidence * 100);
            var message = $"Word recognized: '{word}' with accuracy: {accuracy}% - from user: {userID}";

            OzLogger.Log(LogSource, LogLevel.Info, message);
            // The event is raised for every recognition, even ones below the accuracy level that
            // are not forwarded.
            CallOnWordRecognized(word, confidence);

            if (accuracy >= Config.AccuracyLevel)
            {
                Out_ToEngine(userID, sessionID, word);
            }

            if (Config.EnableNotifications)
            {
                ShowBalloonHint(message);
            }
        }

        private void ShowBalloonHint(string message)
        {
            var balloon = new OzTrayStatusHint("Speech_to_Text_JS.svg", "Web Speech to Text",
                message);
            OzFeatureTrayIcon.Instance.ShowBalloonHint(balloon);
        }

        /// <summary>
        /// Get the link between the connection and the detectable words.
        /// </summary>
        /// <returns></returns>
        public List<string> GetGrammar()
        {
            List<string> grammar = new List<string>();

            if (DetectableWords == null)
            {
                return grammar;
            }

            // Each detectable word may split into several words; a null split contributes nothing.
            var detectableWords = DetectableWords.Select().Query();
            foreach (var detectableWord in detectableWords)
            {
                var independentWords = detectableWord.ToIndependentWords();
                if (independentWords != null)
                {
                    grammar.AddRange(independentWords);
                }
            }

            // Duplicates are removed before lower-casing, so entries differing only in case or
            // spacing can still repeat.
            grammar = grammar.Distinct().ToList();
            grammar = grammar.Select(x => x.ToLowerInvariant().Trim()).ToList();

            return grammar;
        }
    }
}

/*
 * Plugs the voice side of the AI stack into the framework. It registers the speaker, phone, voice
 * chatbot and speech model types with their type selectors, and declares the communication,
 * background, AI and GGUF features as prerequisites. On initialization it routes the VoIP engine's
 * log output into a dedicated SIP log source that is written to its own file. A single lazily
 * created instance is handed out through Instance, and the framework calls type registration
 * before initialization.
 */
using Ozeki.VoIP;

namespace Ozeki
{
    /// <summary>
    /// Specifies an AI feature.
    /// </summary>
    [OzA_NiceTypeName("AIAV")]
    public class OzFeatureAIAV : OzFeature
    {
        /// <summary>
        /// Holds a reference to the SIP log source.
        /// </summary>
        public OzLogSource LogSourceSIP;

        /// <summary>
        /// The one and only instance of the feature.
        /// </summary>
        private static OzFeatureAIAV _instance;

        /// <summary>
        /// Registers local features classes so that they are available via additional object types.
        /// This method is called before Initialize.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            // Each RegisterType adds the class as a selectable implementation of the generic base.
            // The voice chatbot is registered under three bases, so it can be picked wherever a
            // chatbot, an AI application or an SMS application is chosen.
            OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_AISpeaker));
            OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_AIPhone));
            OzTypeSelector_Reg<OzC_ChatBot>.RegisterType(typeof(OzC_ChatBotAI_Voice));
            OzTypeSelector_Reg<IOzAIApplication>.RegisterType(typeof(OzC_ChatBotAI_Voice));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_ChatBotAI_Voice));
            OzTypeSelector_Reg<OzAIModel>.RegisterType(typeof(OzAIModel_STT));
            OzTypeSelector_Reg<OzAIModel>.RegisterType(typeof(OzAIModel_TTS));
            OzTypeSelector_Reg<OzAIModel>.RegisterType(typeof(OzAIModel_TTSWeb));
        }

        /// <summary>
        /// Returns the features needed by this one.
        /// </summary>
        /// <returns></returns>
        protected override OzFeature[] DoGetDependencies()
        {
            // OzFeatureAIGGUF must be present because the speech to text model calls its InitCuda
            // when it starts.
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBackground.Instance, OzFeatureAI.Instance, OzFeatureAIGGUF.Instance };
        }

        /// <summary>
        /// This is the place where the feature should initialize itself.
        /// It will the only time the framework calls this method.
        /// </summary>
        protected override void DoInitialize()
        {
            SetupVoipLogging();
        }

        /// <summary>
        /// Setup logging for voip engine.
        /// </summary>
        private void SetupVoipLogging()
        {
            // The source is kept in LogSourceSIP so other code can write to the same channel. It
            // is given a file consumer for VoIP.txt and excluded from syslog, so SIP entries go
            // only to that file.
            var logSource = OzLogSource.Create("SIP");
            LogSourceSIP = logSource;

            var consumer = new OzLogConsumerFile(new OzLogConsumerFileConfig("VoIP.txt"));
            OzSystemLogger.RegisterLogConsumer(logSource, consumer);
            OzSystemLogger.ExcludeFromSyslog(logSource);

            // Attach comes before Open, so the transport that forwards the engine's log lines into
            // the SIP source is in place when the logger opens.
            Ozeki.Common.Logger.Attach(new Ozeki.Common.OzLoggerSipTransport(logSource));
            Ozeki.Common.Logger.Open();
        }

        /// <summary>
        /// This method is called when all dependencies of the framework have been fulfilled and
        /// it's time to start. Any resource intensive loads should be made from here because
        /// this is the method that is called by a background thread.
        /// </summary>
        protected override void DoStart()
        {
        }

        /// <summary>
        /// This is the property that returns the one and only instance of the feature implementation.
        /// </summary>
        public static OzFeatureAIAV Instance
        {
            get
            {
                // Double-checked locking: the unlocked check keeps later reads cheap, and the
                // second check inside the lock stops two threads that both saw null from building
                // two instances.
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new OzFeatureAIAV();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Hidden constructor to ensure that the consumer does not create instances.
        /// </summary>
        protected OzFeatureAIAV()
        { }

        /// <summary>
        /// A lock used to block multiple threads from creating the object simultaniously.
        /// </summary>
        private static readonly object _sync = new object();
    }

    /// <summary>
    /// Declares a two-step contract over one transcribed utterance: a check of interest and a
    /// handler, both taking the same transcription text.
    /// </summary>
    public interface ISpeechListener
    {
        public bool IsInterested(string audioTranscription);
        public void HandleSpeech(string audioTranscription);
    }
}

/*
 * Implements the voicemail extension, which serves as its own IExtension. Calls arriving while it
 * is not connected are rejected. Otherwise each call gets an OzVoiceMailCallHandler, which stays
 * in a locked list until it raises OnCompleted. PerformInitLoadedOrCreated3 creates that lock and
 * list, so it must have run before OnCalled. When a message submitted through this connection is
 * accepted or rejected, the file named in its attachment tag is deleted.
 */
using System.Runtime.Serialization;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Voicemail")]
    [OzA_Icon("oz-voicemail-extension.svg")]
    [OzA_Description("Voicemail is an extension which can be called when users want to listen the messages they received while they were busy.",
        DescriptionTitle = "PBX Services",
        Order = -1000)]
    [OzA_FormHeader(DescriptionLabel = "Please specify the general settings of the voicemail.")]
    [DataContract(Name = "OzC_PbxExtension_Voicemail", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_Voicemail : OzC_PbxExtension_Service, Ozeki.VoIP.IExtension
    {
        public const string PARAM_TARGET = "voicemailtarget";

        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_C_PbxExtension_Voicemail();
        }

        public OzConf_C_PbxExtension_Voicemail Conf_C_PbxExtension_Voicemail
        {
            get { return Config as OzConf_C_PbxExtension_Voicemail; }
        }

        /// <summary>
        /// Returning this makes the PBX deliver OnCalled straight to this class.
        /// </summary>
        protected override IExtensionBase CreateExtension()
        {
            return this;
        }

        /// <summary>
        /// Both fields are assigned in PerformInitLoadedOrCreated3, not at declaration. The list is
        /// only touched under _sync, because handlers can complete on other threads while new calls
        /// are added.
        /// </summary>
        object _sync;
        List<OzVoiceMailCallHandler> _voiceMailCallHandlers;

        public void OnCalled(Ozeki.VoIP.IPBXCall call, IncomingCallParams callParams)
        {
            if (this.ConnectionState != OzConnectionState.Connected)
            {
                call.Reject();
                return;
            }

            // Keeping the handler in the list holds a reference to it for as long as the call
            // lasts.
            lock (_sync)
            {
                OzVoiceMailCallHandler voiceMailCallHandler = new OzVoiceMailCallHandler(this, call, callParams, this.LogSource);
                voiceMailCallHandler.OnCompleted += voiceMailCallHandler_OnCompleted;
                _voiceMailCallHandlers.Add(voiceMailCallHandler);
            }
        }

        /// <summary>
        /// The handler is unsubscribed first, so it cannot call back a second time. The Contains
        /// check makes a repeated or unknown sender a no-op.
        /// </summary>
        void voiceMailCallHandler_OnCompleted(object sender, EventArgs e)
        {
            OzVoiceMailCallHandler voiceMailCallHandler = (OzVoiceMailCallHandler)sender;
            voiceMailCallHandler.OnCompleted -= voiceMailCallHandler_OnCompleted;

            lock (_sync)
            {
                if (_voiceMailCallHandlers.Contains(voiceMailCallHandler))
                {
                    _voiceMailCallHandlers.Remove(voiceMailCallHandler);
                }
            }
        }

        public OzC_PbxExtension_Voicemail()
        {
        }

        public OzC_PbxExtension_Voicemail(string phoneNumber)
            : base(phoneNumber)
        {
        }

        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            _sync = new object();
            _voiceMailCallHandlers = new List<OzVoiceMailCallHandler>();
        }

        /// <summary>
        /// Accepted and rejected submits both end with the attachment removed, so the file is not
        /// kept after either delivery outcome.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            deleteAttachment(task.Message);
        }

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            deleteAttachment(task.Message);
        }

        /// <summary>
        /// A message without the Attachment_Path__1 tag, or with an empty one, is left alone.
        /// </summary>
        private void deleteAttachment(OzMessage message)
        {
            string attachmentFilePath = message.Tags.GetTag("Attachment_Path__1");
            if (string.IsNullOrEmpty(attachmentFilePath))
                return;

            ZenbeNex.DeleteFile(attachmentFilePath);
        }
    }
}

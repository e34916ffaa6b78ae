/*
 * Records one voicemail message for one call. The constructor gathers the callee's notification
 * settings and the voicemail configuration, builds an OzML engine for the call, and subscribes to
 * call and engine events. Execute then fills the record script and starts it against a temp file.
 * A RecordCompletedNotification reports the duration. Either the call ending or the script
 * finishing runs completed(). That unsubscribes, ends the call, and cancels the engine. Next it
 * saves and e-mails the recording if it is long enough, deletes the temp file and raises
 * OnCompleted.
 */
using Ozeki.VoIP;

using Ozeki.OzML;
using Ozeki.OzML.Notifications;

namespace Ozeki.PBX
{
    internal class OzVoiceMailRecordCommand : IVoiceMailCommand
    {
        private OzC_PbxExtension_Voicemail _c;
        private OzConf_VoiceMail_Notification _confOfUser;
        private OzConf_C_PbxExtension_Voicemail _confOfVoicemail;
        private IPBXCall _call;
        private OzLogSource _logSource;

        private OzMLEngine _ozMLEngine;

        private string _callee;
        private string _caller;

        /// <summary>
        /// Captured when Execute starts; getRecordingFileName uses it for the date part of the file
        /// name.
        /// </summary>
        private DateTime _recordingStartedDateTime;
        private string _recordingTempFilePath;

        /// <summary>
        /// Stays 0 unless a RecordCompletedNotification arrives, so any positive minimum then drops
        /// the message.
        /// </summary>
        private int _recordingDurationInSecs;

        #region [Logging]

        private void logInfo(string infoMessage)
        {
            OzLogger.Log(_logSource, LogLevel.Info, infoMessage);
        }

        private void logWarning(string warningMessage)
        {
            OzLogger.Log(_logSource, LogLevel.Warning, warningMessage);
        }

        private void logError(string errorMessage)
        {
            OzLogger.Log(_logSource, LogLevel.Error, errorMessage);
        }

        #endregion

        #region [Completed event]

        /// <summary>
        /// Handlers are removed first, so the state change from rejecting or hanging up, and the
        /// engine completion from Cancel, cannot reach completed again through them. The recording
        /// is saved before the temp file is deleted, because every save copies from that file.
        /// </summary>
        private void completed()
        {
            wireDownEvents(_call);
            wireDownEvents(_ozMLEngine);

            rejectOrHangupCall();
            _ozMLEngine.Cancel();

            saveRecording_AndSendEmail();
            deleteFile(_recordingTempFilePath);

            callOnCompleted();
        }

        /// <summary>
        /// The same generated file name is used for the attachment copy and the new-messages copy.
        /// If the attachment copy fails, its path is null and the e-mail is sent without an
        /// attachment. The new-messages copy is made whether or not e-mail is enabled.
        /// </summary>
        private void saveRecording_AndSendEmail()
        {
            if (_recordingDurationInSecs < _confOfVoicemail.MinRecordingLengthInSecs)
            {
                logInfo("Recording duration has not reached the minimum length so it will not be saved. Recording duration: " + _recordingDurationInSecs.ToString() +
                    " secs, Minimum duration: " + _confOfVoicemail.MinRecordingLengthInSecs.ToString() + " secs");
                return;
            }

            string voicemailFileName = getRecordingFileName();

            if (_confOfUser.EnableEmailNotification)
            {
                if (_confOfVoicemail.AttachRecordingsToEmail)
                {
                    string attachmentFilePath = saveRecording_ToAttachmentsDir(voicemailFileName);
                    sendEmailWithAttachment(attachmentFilePath);
                }
                else
                {
                    sendEmailWithAttachment(null);
                }
            }

            saveRecording_ToNewMessagesDir(voicemailFileName);
        }

        /// <summary>
        /// A still-ringing call is rejected. An answered call is hung up. An ended call is left as
        /// it is.
        /// </summary>
        private void rejectOrHangupCall()
        {
            if (_call.CallState.IsRinging())
                _call.Reject();
            else if (!_call.CallState.IsCallEnded())
                _call.HangUp();
        }

        public event EventHandler OnCompleted;

        private void callOnCompleted()
        {
            OnCompleted?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region [Event handlers]

        void call_CallStateChanged(object sender, Ozeki.VoIP.CallStateChangedArgs e)
        {
            if(e.State.IsCallEnded())
            {
                completed();
            }
        }

        void ozMLEngine_OnCompleted(object sender, EventArgs e)
        {
            completed();
        }

        /// <summary>
        /// Other notification types are ignored; only the record result carries the duration.
        /// </summary>
        void ozMLEngine_OnNotificationSent(object sender, NotificationEventArgs e)
        {
            if (e == null) return;

            RecordCompletedNotification notification = e.Notification as RecordCompletedNotification;
            if (notification == null) return;

            _recordingDurationInSecs = notification.Duration;
        }

        void ozMLEngine_OnErrorOccured(object sender, Ozeki.CommandResultEventArgs e)
        {
            logError("OzML execution error. Code: " + e.CommandResult.Code.ToString() + ", Message: " + e.CommandResult.Message);
        }

        #endregion

        #region [Wire up]

        private void wireUpEvents(OzMLEngine ozMLEngine)
        {
            ozMLEngine.OnCompleted += ozMLEngine_OnCompleted;
            ozMLEngine.OnErrorOccured += ozMLEngine_OnErrorOccured;
            ozMLEngine.OnNotificationSent += ozMLEngine_OnNotificationSent;
        }

        private void wireDownEvents(OzMLEngine ozMLEngine)
        {
            ozMLEngine.OnCompleted -= ozMLEngine_OnCompleted;
            ozMLEngine.OnErrorOccured -= ozMLEngine_OnErrorOccured;
            ozMLEngine.OnNotificationSent -= ozMLEngine_OnNotificationSent;
        }

        private void wireUpEvents(IPBXCall call)
        {
            call.CallStateChanged += call_CallStateChanged;
        }

        private void wireDownEvents(IPBXCall call)
        {
            call.CallStateChanged -= call_CallStateChanged;
        }

        #endregion

        #region [IVoiceMailCommand]

        /// <summary>
        /// Returning on an empty script happens before the temp file or start time is set. The temp
        /// path must exist before parseParameters, because $recordpath is filled from it. The
        /// greeting is spliced into the script text rather than set as a variable.
        /// </summary>
        public void Execute()
        {
            string recordOzML = _confOfVoicemail.RecordOzML;
            if (string.IsNullOrEmpty(recordOzML))
                return;

            logInfo("Recording voicemail message for " + _callee + "...");

            _recordingStartedDateTime = OzDateTime.Now;
            _recordingTempFilePath = Path.GetTempFileName();

            recordOzML = recordOzML.Replace("$greetingmessagemode", evaluateGreetingMessageMode());

            parseParameters();

            _ozMLEngine.RunBatch(recordOzML);
        }

        #endregion

        private void parseParameters()
        {
            _ozMLEngine.SetVar("callee", _callee);

            _ozMLEngine.SetVar("user", _callee);
            // Without an e-mail address, the callee ID stands in for useremail.
            _ozMLEngine.SetVar("useremail", string.IsNullOrEmpty(_confOfUser.EmailAddress) ? _callee : _confOfUser.EmailAddress);

            _ozMLEngine.SetVar("recordpath", _recordingTempFilePath);
            _ozMLEngine.SetVar("format", _confOfVoicemail.VoiceMailFileFormatType.ToFileExtension());
        }

        /// <summary>
        /// Checks run in a fixed order, and a missing file falls through to the next one. For
        /// example, RecordedVoice for a user who never recorded a greeting returns "". The script
        /// then goes straight to the delay and beep.
        /// </summary>
        private string evaluateGreetingMessageMode()
        {
            if (_confOfVoicemail.GreetingMessageBehaviour == OzGreetingMessageBehaviour.TextToSpeech &&
                !string.IsNullOrEmpty(_confOfVoicemail.GreetingMessageText))
            {
                return "<Speak>" + CyneTraStrings.XmlStringEncode(_confOfVoicemail.GreetingMessageText) + "</Speak>";
            }

            string greetingMessageFilePath = OzVoiceMailHelper.GetGreetingMessageFilePath(_callee);

            if (_confOfVoicemail.GreetingMessageBehaviour == OzGreetingMessageBehaviour.RecordedVoice && File.Exists(greetingMessageFilePath))
            {
                return "<Play>" + CyneTraStrings.XmlStringEncode(greetingMessageFilePath) + "</Play>";
            }

            if (_confOfVoicemail.GreetingMessageBehaviour == OzGreetingMessageBehaviour.SoundFile && File.Exists(_confOfVoicemail.GreetingMessageSoundFilePath))
            {
                return "<Play>" + CyneTraStrings.XmlStringEncode(_confOfVoicemail.GreetingMessageSoundFilePath) + "</Play>";
            }

            return "";
        }

        /// <summary>
        /// Errors are logged and null returned, so one failed copy does not stop the rest of
        /// completed().
        /// </summary>
        private string saveRecording_ToNewMessagesDir(string asFileName)
        {
            try
            {
                string tagetFilePath = Path.Combine(OzVoiceMailHelper.GetNewVoicemailsDir(_callee), asFileName);
                saveRecording(tagetFilePath);
                return tagetFilePath;
            }
            catch (Exception ex)
            {
                logError("Failed to save the recording to new messages directory. " + ex.Message);
                return null;
            }
        }

        private string saveRecording_ToAttachmentsDir(string asFileName)
        {
            try
            {
                string tagetFilePath = Path.Combine(OzVoiceMailHelper.GetAttachmentsDir(_callee), asFileName);
                saveRecording(tagetFilePath);
                return tagetFilePath;
            }
            catch (Exception ex)
            {
                logError("Failed to save the recording to new attachments directory. " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Path.GetTempFileName creates the temp file, so it normally exists even if nothing was
        /// recorded. The target folder is created on demand, and an existing file is overwritten.
        /// </summary>
        private void saveRecording(string destFilePath)
        {
            if (!File.Exists(_recordingTempFilePath))
                throw new Exception("Recording temp file does not exists.");

            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(destFilePath));

            File.Copy(_recordingTempFilePath, destFilePath, true);
        }

        /// <summary>
        /// The date part has only minute resolution, so the random part keeps two messages from the
        /// same caller in the same minute apart. The result looks like
        /// &lt;yyyy-MM-dd-HH-mm&gt;_&lt;caller&gt;_&lt;random&gt;.mp3.
        /// </summary>
        private string getRecordingFileName()
        {
            string datePart = _recordingStartedDateTime.ToString("yyyy-MM-dd-HH-mm");
            string uniquePart = CyneTraStrings.RandomString();
            string extension = _confOfVoicemail.VoiceMailFileFormatType.ToFileExtension();

            return datePart + "_" + toFileNamePart(_caller) + "_" + uniquePart + "." + extension;
        }

        /// <summary>
        /// Each character invalid in a file name becomes '_'; for example "a/b" gives "a_b". A null
        /// or empty value is returned unchanged and adds nothing to the name.
        /// </summary>
        private static string toFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                    chars[i] = '_';
            }

            return new string(chars);
        }

        /// <summary>
        /// A failed delete is only logged, so completed() still raises OnCompleted.
        /// </summary>
        private void deleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                logError("Failed to delete file. " + ex.Message + " " + filePath);
            }
        }

        /// <summary>
        /// With no e-mail address for the user, the admin is warned instead and no recording is
        /// sent.
        /// </summary>
        private void sendEmailWithAttachment(string attachmentFilePath)
        {
            var owner = _call.Owner;

            if (string.IsNullOrEmpty(_confOfUser.EmailAddress))
            {
                sendMsg_WarningAdmin(owner);
                return;
            }

            sendMsg_SendEmail(owner, attachmentFilePath);
        }

        private void sendMsg_WarningAdmin(IExtensionBase source)
        {
            OzMessage message = new OzMessage();
            message.FromConnection = _c.ID;
            message.FromAddress = source.ExtensionID;

            message.ToAddress = "admin@localhost";
            message.ToConnection = "admin@localhost";

            message.Tags.AddTag("Subject", _confOfVoicemail.EmailTemplateSubject);
            message.Text = "No e-mail address has been set for '" + source.ExtensionID + "' for forwarding the Voicemail attachment. " +
                "Please set an e-mail address to enable '" + source.ExtensionID +
                "' to get missed calls in the e-mail attachment.";

            _c.Msg.Out(message);
        }

        /// <summary>
        /// The message goes to the Any_Email_Connection@localhost connection. An attachment is
        /// added only when the copy into the attachments folder succeeded.
        /// </summary>
        private void sendMsg_SendEmail(IExtensionBase source, string attachmentFilePath)
        {
            OzMessage message = new OzMessage();
            message.FromConnection = _c.ID;
            message.FromAddress = source.ExtensionID;

            message.ToAddress = _confOfUser.EmailAddress;
            message.ToConnection = "Any_Email_Connection@localhost";

            message.Tags.AddTag("Subject", evaluateVariables(_confOfVoicemail.EmailTemplateSubject));
            message.Text = evaluateVariables(_confOfVoicemail.EmailTemplateText);

            if (!string.IsNullOrEmpty(attachmentFilePath))
                message.AttachmentAdd(attachmentFilePath, null, null);

            _c.Msg.Out(message);
        }

        private string evaluateVariables(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return text.Replace("$caller", _caller);
        }

        /// <summary>
        /// Events are wired here, before Execute, so a call that ends early still runs completed().
        /// </summary>
        public OzVoiceMailRecordCommand(OzC_PbxExtension_Voicemail c, IPBXCall call, string callee, string caller, OzLogSource logSource)
        {
            _c = c;

            _confOfUser = findUserConfig(callee);
            _confOfVoicemail = c.Conf_C_PbxExtension_Voicemail;

            _call = call;
            _callee = callee;
            _caller = caller;
            _logSource = logSource;

            OzApi_ContextPbx context = new OzApi_ContextPbx(call, null);
            context.User = _c;
            _ozMLEngine = new OzMLEngine(context);

            wireUpEvents(_call);
            wireUpEvents(_ozMLEngine);
        }

        private OzConf_VoiceMail_Notification findUserConfig(string id)
        {
            OzC c = OzConnectionManager.Instance.Where(c => c.ID == id + "@localhost").FirstOrDefault();

            if (c != null)
            {
                var phone = c as OzC_PbxExtension_SipPhone;

                if (phone != null)
                {
                    if (phone.VoiceMail_Notification != null)
                    {
                        return phone.VoiceMail_Notification;
                    }
                }
            }

            return new OzConf_VoiceMail_Notification();
        }
    }
}

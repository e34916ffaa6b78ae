/*
 * Plays a user's voicemail box by running the configured OzML play script on a PBX call. The
 * constructor looks up the user's notification settings, creates an OzML engine bound to the call
 * with the voicemail extension as user, and subscribes to the call's state and the engine's
 * completion and errors. Execute loads the new and old voicemail folders into engine variables and
 * runs the script. Whichever comes first, the call ending or the script completing, triggers a
 * cleanup that unhooks the events, ends the call if it is still up, cancels the engine and raises
 * OnCompleted.
 */
using Ozeki.VoIP;
using Ozeki.OzML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ozeki;

namespace Ozeki.PBX
{
    class VoiceMailPlayCommand : IVoiceMailCommand
    {
        #region Data Members

        private readonly OzC_PbxExtension_Voicemail _c;
        private readonly IPBXCall _call;
        private readonly OzConf_VoiceMail_Notification _configOfUser;
        private readonly OzConf_C_PbxExtension_Voicemail _confOfVoicemail;
        private readonly OzLogSource _logSource;
        private readonly OzMLEngine _ozMLEngine;
        private readonly string _caller;

        #endregion Data Members

        #region Logging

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

        #endregion Logging

        #region Constructor

        public VoiceMailPlayCommand(OzC_PbxExtension_Voicemail c, IPBXCall call, string caller, OzLogSource logSource)
        {
            _c = c;
            _call = call;
            // _configOfUser is never null, because findUserConfig returns a default object when no
            // settings are found.
            _configOfUser = findUserConfig(caller);
            _confOfVoicemail = c.Conf_C_PbxExtension_Voicemail;
            _caller = caller;
            _logSource = logSource;
            // The engine context wraps this call and carries the voicemail extension as its User.
            _ozMLEngine = new OzMLEngine(new OzApi_ContextPbx(call) { User = _c });
            wireUpEvents(_call);
            wireUpEvents(_ozMLEngine);
        }

        #endregion Constructor

        #region Events

        public event EventHandler? OnCompleted;
        private void callOnCompleted()
        {
            this.OnCompleted?.Invoke(this, EventArgs.Empty);
        }
        #endregion Events

        #region Event Handling

        private void call_CallStateChanged(object? sender, CallStateChangedArgs e)
        {
            if (e.State.IsCallEnded())
                completed();
        }

        private void ozMLEngine_OnCompleted(object? sender, EventArgs e)
        {
            completed();
        }

        /// <summary>
        /// Errors are only logged; they do not end the command, which still waits for engine
        /// completion or the end of the call.
        /// </summary>
        private void ozMLEngine_OnErrorOccured(object? sender, CommandResultEventArgs e)
        {
            logError("OzML execution error. Code: " + e.CommandResult.Code.ToString() + ", Message: " + e.CommandResult.Message);
        }
        #endregion Event Handling

        #region Hooking & unhooking of events

        private void wireUpEvents(OzMLEngine ozMLEngine)
        {
            ozMLEngine.OnCompleted += ozMLEngine_OnCompleted;
            ozMLEngine.OnErrorOccured += ozMLEngine_OnErrorOccured;
        }

        private void wireDownEvents(OzMLEngine ozMLEngine)
        {
            ozMLEngine.OnCompleted -= ozMLEngine_OnCompleted;
            ozMLEngine.OnErrorOccured -= ozMLEngine_OnErrorOccured;
        }

        private void wireUpEvents(IPBXCall call)
        {
            call.CallStateChanged += call_CallStateChanged;
        }

        private void wireDownEvents(IPBXCall call)
        {
            call.CallStateChanged -= call_CallStateChanged;
        }

        #endregion Hooking & unhooking of events

        public void Execute()
        {
            var ozMLBatch = _confOfVoicemail.PlayOzML;
            // Without a configured play script the method returns without running the engine; the
            // command then finishes only when the call ends.
            if (string.IsNullOrEmpty(ozMLBatch))
            {
                return;
            }

            logInfo($"Playing voicemails to {_caller}...");

            // Variables are set before RunBatch so the script sees them from its first command.
            parseParameters();
            _ozMLEngine.RunBatch(ozMLBatch);
        }

        #region Methods

        /// <summary>
        /// Both event sources are unhooked first, so the call state change caused by the hang-up
        /// below, or a late engine completion, cannot run completed again.
        /// </summary>
        private void completed()
        {
            wireDownEvents(_call);
            wireDownEvents(_ozMLEngine);
            rejectOrHangupCall();
            _ozMLEngine.Cancel();
            callOnCompleted();
        }

        /// <summary>
        /// A still-ringing call is rejected rather than hung up; an already ended call is left
        /// alone.
        /// </summary>
        private void rejectOrHangupCall()
        {
            if (_call.CallState.IsRinging())
            {
                _call.Reject();
                return;
            }

            if (!_call.CallState.IsCallEnded())
                _call.HangUp();
        }

        private void parseParameters()
        {
            var voicemailsrootdir = OzVoiceMailHelper.GetVoicemailsRootDir(_caller);

            var newVoicemailsDir = OzVoiceMailHelper.GetNewVoicemailsDir(_caller);
            var newVoicemails = createMessagesObjects(newVoicemailsDir);

            var oldVoicemailsDir = OzVoiceMailHelper.GetOldVoicemailsDir(_caller);
            var oldVoicemails = createMessagesObjects(oldVoicemailsDir);
            
            // The same values are published under two sets of names: newvoicemails and voicemails,
            // newvoicemailcount and messagecount, the three folder paths, and format and greeting
            // path, so scripts using either naming find them. Only new messages fill voicemails
            // and messagecount.
            _ozMLEngine.SetArray("newvoicemails", newVoicemails);
            _ozMLEngine.SetArray("oldvoicemails", oldVoicemails);
            _ozMLEngine.SetVar("newvoicemailcount", newVoicemails.Count.ToString());
            _ozMLEngine.SetVar("newvoicemailsdir", newVoicemailsDir);
            _ozMLEngine.SetVar("oldvoicemailsdir", oldVoicemailsDir);
            _ozMLEngine.SetVar("voicemailsrootdir", voicemailsrootdir);

            _ozMLEngine.SetVar("username", _caller);
            // Falls back to the caller ID when the user has no e-mail address configured.
            _ozMLEngine.SetVar("useremail", string.IsNullOrEmpty(_configOfUser.EmailAddress) ? _caller : _configOfUser.EmailAddress);
            _ozMLEngine.SetVar("caller", _caller);
            _ozMLEngine.SetVar("greetingmessagefileformat", OzVoiceMailFileFormatTypeEx.ToFileExtension(OzVoiceMailFileFormatType.MP3));
            _ozMLEngine.SetVar("greetingmessagefilepath", OzVoiceMailHelper.GetGreetingMessageFilePath(_caller));

            _ozMLEngine.SetArray("voicemails", newVoicemails);
            _ozMLEngine.SetVar("messagecount", newVoicemails.Count.ToString());
            _ozMLEngine.SetVar("voicemailrootpath", voicemailsrootdir);
            _ozMLEngine.SetVar("newmessagepath", newVoicemailsDir);
            _ozMLEngine.SetVar("oldmessagepath", oldVoicemailsDir);
            _ozMLEngine.SetVar("format", OzVoiceMailFileFormatTypeEx.ToFileExtension(OzVoiceMailFileFormatType.MP3));
            _ozMLEngine.SetVar("greetingmessage", OzVoiceMailHelper.GetGreetingMessageFilePath(_caller));
        }

        private List<object> createMessagesObjects(string directory)
        {
            string[] voicemails = getFiles(directory);
            return createMessagesObjects(voicemails);
        }

        private List<object> createMessagesObjects(string[] filePaths)
        {
            // Files that fail to parse are logged and skipped, so the list may hold fewer entries
            // than there are files.
            var messages = new List<object>(filePaths.Length);
            foreach (var filePath in filePaths)
            {
                try
                {
                    var message = createMessageObject(filePath);
                    messages.Add(message);
                }
                catch (Exception ex)
                {
                    logError("Failed to load a voicemail. It will be skipped from playing. " + ex.Message + " File: " + filePath);
                    continue;
                }
            }
            return messages;
        }

        private object createMessageObject(string filePath)
        {
            // The name, extension included, must split on underscores into exactly three parts,
            // and the first part on hyphens into exactly five. Example: 11-22-33-44-55_1001_x.mp3
            // gives caller 1001 and date 11.22.33 44:55; an extra underscore anywhere makes four
            // pieces and throws.
            var fileParts = Path.GetFileName(filePath).Split('_');
            if (fileParts.Length != 3)
            {
                throw new Exception("Failed to parse message parts from file name.");
            }

            var recordingDateParts = fileParts[0].Split('-');
            if (recordingDateParts.Length != 5)
            {
                throw new Exception("Failed to parse recording date from file name.");
            }

            return new
            {
                path = filePath,
                caller = fileParts[1],
                date = $"{recordingDateParts[0]}.{recordingDateParts[1]}.{recordingDateParts[2]} {recordingDateParts[3]}:{recordingDateParts[4]}"
            };
        }

        /// <summary>
        /// A missing folder or any error while listing returns an empty array, so a mailbox without
        /// folders plays with zero messages. Only files directly in the folder are listed.
        /// </summary>
        private string[] getFiles(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                    return new string[0];

                return Directory.GetFiles(directory);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private OzConf_VoiceMail_Notification findUserConfig(string id)
        {
            var user = OzConnectionManager.Instance
                .Where(c => c.ID == id + "@localhost")
                .FirstOrDefault();
            if (user is null || user is not OzC_PbxExtension_SipPhone sipPhone)
            {
                return new OzConf_VoiceMail_Notification();
            }

            if (sipPhone.VoiceMail_Notification is null)
            {
                return new OzConf_VoiceMail_Notification();
            }
            return sipPhone.VoiceMail_Notification;
        }
        #endregion Methods
    }
}

/*
 * Decides, when a call to the voicemail service starts ringing, whether to record a message for
 * someone or to play a mailbox back to the caller, and runs the matching command. The decision
 * compares what each leg of the call dialed; the handler stays subscribed to the call until the
 * command reports completion, then unsubscribes and raises its own OnCompleted.
 */
using System;
using Ozeki.VoIP;
using Ozeki.OzML;

namespace Ozeki.PBX
{
    class OzVoiceMailCallHandler
    {
        #region Data Members

        private readonly OzC_PbxExtension_Voicemail _c;
        private readonly IPBXCall _call;
        private readonly IncomingCallParams _callParams;
        private readonly ICallManager _callManager;
        private readonly OzLogSource _logSource;

        #endregion Data Members

        #region Constructor

        public OzVoiceMailCallHandler(OzC_PbxExtension_Voicemail c, IPBXCall call, IncomingCallParams callParams, OzLogSource logSource)
        {
            _c = c;
            _call = call;
            _callParams = callParams;
            _callManager = OzPbxCallManager.Instance;
            _logSource = logSource;
            _call.CallStateChanged += call_CallStateChanged;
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
            // Only Ringing triggers work; if the other leg cannot be found the handler does
            // nothing and remains subscribed.
            if (e.State != CallState.Ringing)
                return;
            var otherCall = _callManager.SessionContainer.GetOtherCall(_call);
            if (otherCall is null)
                return;

            // The caller is the extension owning the other leg. Example: if both legs dialed the
            // same number, the caller reached voicemail directly and hears a mailbox; if the
            // dialed values differ, the call was routed here and a message is recorded for the
            // resolved target.
            var caller = otherCall.Owner.ExtensionID;
            if (IsRoutedCall(_call, otherCall))
            {
                var callee = GetTarget(_callManager, _callParams, otherCall);
                record(callee, caller);
            }
            else
            {
                // play receives the caller's ID as its callee, so the mailbox played is the
                // caller's own.
                play(caller);
            }
        }

        #endregion event handling

        #region Methods

        private void play(string callee)
        {
            var voiceMailCommand = new VoiceMailPlayCommand(_c, _call, callee, _logSource);
            voiceMailCommand.OnCompleted += voiceMailCommand_OnCompleted;
            voiceMailCommand.Execute();
        }

        private void record(string callee, string caller)
        {
            var voiceMailCommand = new OzVoiceMailRecordCommand(_c, _call, callee, caller, _logSource);
            voiceMailCommand.OnCompleted += voiceMailCommand_OnCompleted;
            voiceMailCommand.Execute();
        }

        /// <summary>
        /// Unhooks both the command and the call before raising OnCompleted, so a later Ringing
        /// state on the same call starts no second command through this handler.
        /// </summary>
        private void voiceMailCommand_OnCompleted(object? sender, EventArgs e)
        {
            if (sender is not IVoiceMailCommand command)
                return;

            command.OnCompleted -= voiceMailCommand_OnCompleted;

            _call.CallStateChanged -= call_CallStateChanged;

            callOnCompleted();
        }

        /// <summary>
        /// Target priority: an explicit voicemailtarget parameter, then the extension of the
        /// previous destination, then the user part of the SIP number the other leg dialed.
        /// </summary>
        private static string GetTarget(ICallManager callManager, IncomingCallParams callParams, IBaseCall otherCall)
        {
            if (callParams.AdditionalParameters.TryGetValue("voicemailtarget", out var target))
            {
                return target;
            }

            if (callParams.PrevDestination is not null)
            {
                return callParams.PrevDestination.ExtensionID;
            }

            return otherCall.DialInfo.SIPDialed.UserName;
        }

        private static bool IsRoutedCall(IBaseCall call, IBaseCall otherCall)
        {
            if (call.DialInfo.Dialed == otherCall.DialInfo.Dialed)
                return false;

            return true;
        }

        #endregion Methods
    }
}

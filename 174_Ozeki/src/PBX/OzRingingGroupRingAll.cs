/*
 * Rings every configured member at once and skips busy members unless the configuration allows
 * calling them. The group fails when no call can be placed, or when the last member call ends
 * before the caller is connected.
 */
namespace Ozeki.PBX {
/// <summary>
/// Calls all of the members at once. 
/// Rings <see cref="OzConf_C_PbxExtension_RingGroup.RingTimeInSeconds"/> seconds before disconnects the calls
/// </summary>
public class OzRingingGroupRingAll : OzRingingGroupStrategyBase {
    public OzRingingGroupRingAll(VoIP.IPBXCall incomingCall, VoIP.IExtension ownerExtension, OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource)
        : base(incomingCall, ownerExtension, config, logSource) {
    }

    public override void Start() {
        if (IsStarted) {
            return;
        }
        IsStarted = true;

        NumbersToDial = new List<string>(Config.MemberIDs);
        NumbersToDial = Config.CallBusyMember ? NumbersToDial : OzStrategyHelpers.GetAvailableMembers(NumbersToDial, CallManager.ActiveSessions);

        // The ring timer runs only while the caller is not yet in call; when it fires, member
        // calls still ringing are hung up, and their ends come back through OnOutgoingCallEnded.
        if (!IncomingCall.CallState.IsInCall()) {
            RingTimer.Start();
        }
        if (!TryCallAllMember()) {
            CallOnCompleted(false);
            HangUpIncomingCall();
        }
    }

    /// <summary>
    /// Count already excludes the call that just ended, so this fires when the last member call
    /// goes.
    /// </summary>
    protected override void OnOutgoingCallEnded(VoIP.ICall outgoingCall, VoIP.CallState callState) {
        if (OutgoingCalls.Count == 0 && !IncomingCall.CallState.IsInCall()) {
            CallOnCompleted(false);
            HangUpIncomingCall();
        }
    }

    public override string GetStrategyName() => "Ring all";
}
}

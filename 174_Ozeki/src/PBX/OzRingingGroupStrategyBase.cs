/*
 * Adds a ring time limit and the member-by-member hunt on top of the abstract strategy. Start
 * filters out busy members after the subclass has filled NumbersToDial. It starts a
 * System.Timers.Timer built from RingTimeInSeconds if the caller is not yet in call. When the
 * timer fires, member calls still ringing or in setup are hung up, and each end moves the hunt on
 * with a freshly restarted timer. An answer stops the timer.
 */
namespace Ozeki.PBX;
using System.Timers;

public abstract class OzRingingGroupStrategyBase : OzAbstractRingingStrategy {
    protected OzConf_C_PbxExtension_RingGroup Config { get; private set; }
    protected Timer RingTimer { get; private set; }

    public OzRingingGroupStrategyBase(VoIP.IPBXCall incomingCall, VoIP.IExtension ownerExtension, OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource)
      : base(incomingCall, ownerExtension, logSource, config.RingGroupType == OzRingGroupType.Conference) {
        this.Config = config;
        // The timer interval is in milliseconds, so 20 seconds becomes 20000.
        this.RingTimer = new Timer(config.RingTimeInSeconds * 1000);
        this.RingTimer.Elapsed += RingTimer_Elapsed;
    }

    public override void Start() {
        // A member is removed when it appears as caller or callee in any active session, unless
        // CallBusyMember is set.
        NumbersToDial = Config.CallBusyMember ? NumbersToDial : OzStrategyHelpers.GetAvailableMembers(NumbersToDial, CallManager.ActiveSessions);

        if (!IncomingCall.CallState.IsInCall()) {
            RingTimer.Start();
        }
        base.Start();
    }

    /// <summary>
    /// The timer is stopped first because a System.Timers.Timer repeats by default and would
    /// otherwise hang up later members as well.
    /// </summary>
    private void RingTimer_Elapsed(object? sender, ElapsedEventArgs e) {
        RingTimer.Stop();
        foreach (var call in OutgoingCalls) {
            if (call.CallState.IsRinging() || call.CallState.IsInSetupCall()) {
                OzLogger.Log(LogSource, LogLevel.Info, $"Ring time {Config.RingTimeInSeconds} elapsed, hanging up {call.DialInfo.Dialed}");
                call.HangUp();
            }
        }
    }

    /// <summary>
    /// Stop followed by Start resets the countdown, so the next member gets the full ring time.
    /// </summary>
    protected void RestartRingTimer() {
        RingTimer.Interval = Config.RingTimeInSeconds * 1000;
        RingTimer.Stop();
        RingTimer.Start();
    }
    /// <summary>
    /// Hangs up the root call if the given call is one of the outgoing calls.
    /// </summary>
    /// <param name="outgoingCall">The Caller outgoing call of the root call.</param>
    /// <returns>If any call hanged</returns>
    public bool HangUpRootCall(VoIP.ICall outgoingCall) {
        if (outgoingCall == null) {
            return false;
        }
        foreach (var call in OutgoingCalls) {
            if (call.CallID == outgoingCall.CallID) {
                HangUpRootCall();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hangs up the incoming call, or lets the calling ringing group hang up its root call.
    /// </summary>
    public void HangUpRootCall() {
        if (IncomingCall == null) {
            return;
        }

        // If the caller came from another ringing group, that group is asked to hang up its own
        // root call; otherwise the incoming call itself is hung up.
        var otherCall = CallManager.SessionContainer.GetOtherCall(IncomingCall);
        if (otherCall != null && otherCall.Owner.Type == "RingingGroup") {
            var owner = otherCall.Owner as OzRingingGroupExtension;
            if (owner != null) {
                owner.HangupRootCall(otherCall);
                return;
            }
        }

        IncomingCall.HangUp();
    }

    protected override void OnOutgoingCallEnded(VoIP.ICall outgoingCall, VoIP.CallState callState) {
        if (IncomingCall == null) {
            return;
        }

        // A rerouted caller ends the group. A caller not yet in call moves on to the next member
        // with fresh ring time. A caller already in call needs nothing here.
        if (IncomingCall.CallState == VoIP.CallState.Rerouted) {
            HangUpIncomingCall();
            CallOnCompleted(false);
        } else if (!IncomingCall.CallState.IsInCall()) {
            // no transfered call -> lets continue
            RestartRingTimer();
            if (!TryCallNextMember()) {
                CallOnCompleted(false);
                HangUpIncomingCall();
            }
        }
    }

    protected override void OnMemberAnswered(VoIP.ICall outgoingCall) {
        if (RingTimer != null) {
            RingTimer.Stop();
        }
        base.OnMemberAnswered(outgoingCall);
    }

    protected override void Dispose() {
        if (RingTimer != null) {
            RingTimer.Elapsed -= RingTimer_Elapsed;
            RingTimer.Dispose();
            // Clearing the property makes the null checks in OnMemberAnswered and here skip a
            // timer that is already disposed.
            RingTimer = null!;
        }
        base.Dispose();
    }


}

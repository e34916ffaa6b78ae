/*
 * Places the calls a PBX group makes to its members for one incoming call, and tears them all down
 * once the group is done. Subclasses fill NumbersToDial and call Start. Start then dials through
 * TryCallNextMember, one member at a time, or TryCallAllMember, all at once. Each created call
 * gets a state handler before the call manager routes it. Member state changes are handled under
 * one lock and lead either to the answered path or to the ended path. The answered path joins the
 * caller to the member by transfer or conference, and the ended path lets the subclass decide what
 * happens next. Completion runs once through CallOnCompleted, which disposes and raises
 * OnCompleted.
 */
namespace Ozeki.PBX {
/// <summary>
/// Abstract class for ringing ring strategies.
/// </summary>
public abstract class OzAbstractRingingStrategy {
    private readonly Ozeki.VoIP.IPBXCallFactory _pbxCallFactory;
    /// <summary>
    /// Non-null only for conference groups, where the caller and every answering member are joined
    /// in one room instead of being transferred.
    /// </summary>
    private VoIP.ConferenceRoom? _conferenceRoom;

    protected readonly VoIP.IPBXCall IncomingCall;
    protected readonly VoIP.IExtensionBase OwnerExtension;

    /// <summary>
    /// Member calls that were created and have not yet ended or been hung up; handleCallEnded
    /// removes entries one by one and HangUpOutGoingCalls clears them all.
    /// </summary>
    protected readonly Common.ConcurrentList<VoIP.ICall> OutgoingCalls = [];
    protected readonly VoIP.ICallManager CallManager;
    protected VoIP.ISession? GroupSession;

    /// <summary>
    /// Pending member numbers. TryCallNextMember takes them from the front and removes them, while
    /// TryCallAllMember reads them all and leaves the list unchanged.
    /// </summary>
    protected List<string> NumbersToDial = [];
    protected OzLogSource LogSource;
    /// <summary>
    /// Guards Start so its dialing runs at most once per instance.
    /// </summary>
    protected bool IsStarted = false;

    /// <summary>
    /// Called after the ended call has already been taken out of OutgoingCalls, so
    /// OutgoingCalls.Count here counts only the calls that remain.
    /// </summary>
    protected abstract void OnOutgoingCallEnded(VoIP.ICall outgoingCall, VoIP.CallState callState);

    public abstract string GetStrategyName();

    protected OzAbstractRingingStrategy(VoIP.IPBXCall incomingCall, VoIP.IExtensionBase ownerExtension, OzLogSource logger, bool isConference) {
        if (isConference) {
            _conferenceRoom = new Ozeki.VoIP.ConferenceRoom();
        }
        IncomingCall = incomingCall;
        OwnerExtension = ownerExtension;
        LogSource = logger;
        CallManager = OzPbxCallManager.Instance;
        _pbxCallFactory = OzFeaturePbxCallFactory.Instance;
        // Subscribing here lets a caller who hangs up at any point stop the whole group; Dispose
        // removes this handler.
        IncomingCall.CallStateChanged += IncomingCallOnCallStateChanged;
    }

    /// <summary>
    /// When the caller's call ends, any conference is stopped and released and completion is
    /// reported as failure. HangUpIncomingCall acts only if the state still counts as in call or
    /// ringing.
    /// </summary>
    private void IncomingCallOnCallStateChanged(object? sender, VoIP.CallStateChangedArgs e) {
        if (e.State.IsCallEnded()) {
            OzLogger.Log(LogSource, LogLevel.Debug, "Incoming call ended. CallerID: '" + IncomingCall.DialInfo.CallerID + "' State: " + e.State.NiceTypeName());
            if (_conferenceRoom != null) {
                _conferenceRoom.StopConferencing();
                _conferenceRoom.Dispose();
            }

            HangUpIncomingCall();
            CallOnCompleted(false);
        }
    }

    private void OutgoingCallStateChanged(object? sender, VoIP.CallStateChangedArgs e) {
        var outgoingCall = sender as VoIP.ICall;
        if (outgoingCall == null) {
            return;
        }

        // One lock covers every member call's events, so two member events never update
        // OutgoingCalls or NumbersToDial at the same time.
        lock (_sync) {
            OzLogger.Log(LogSource, LogLevel.Debug, "Group child call state changed. ExtensionID: '" + OwnerExtension.ExtensionID + "' CallerID: '" + outgoingCall.DialInfo.CallerID + "' State: " + e.State.NiceTypeName());
            if (e.State.IsCallEnded()) {
                handleCallEnded(outgoingCall, e);
            } else if (e.State == VoIP.CallState.InCall) {
                OnMemberAnswered(outgoingCall);
            }
        }
    }

    /// <summary>
    /// The call is removed before OnOutgoingCallEnded runs, so subclasses see the remaining count.
    /// A failed removal means the answered path or HangUpOutGoingCalls had already taken the call
    /// out.
    /// </summary>
    private void handleCallEnded(VoIP.ICall outgoingCall, VoIP.CallStateChangedArgs e) {
        if (e.State == VoIP.CallState.Error) {
            var callerId = outgoingCall.DialInfo.CallerID;
            OzLogger.Log(LogSource, LogLevel.Debug, "Group child call error. ExtensionID: '" + OwnerExtension.ExtensionID + "' CallerID: '" + callerId + "' State: " + e.State.NiceTypeName());
        }

        UnregisterOutGoingCall(outgoingCall);
        if (!OutgoingCalls.TryRemove(outgoingCall)) {
            OzLogger.Log(LogSource, LogLevel.Debug, "Group child call already removed. ExtensionID: '" + OwnerExtension.ExtensionID + "' CallerID: '" + outgoingCall.DialInfo.CallerID + "'");
        }

        OnOutgoingCallEnded(outgoingCall, e.State);

        if (_conferenceRoom == null) return;

        // In a conference, the group ends with success once the leaving member leaves only the
        // caller in the room while the caller is in call. For example, with the caller and two
        // members the count is 3; one member leaves and it drops to 2 with no action, the second
        // leaves and at 1 the caller is hung up.
        _conferenceRoom.RemoveFromConference(outgoingCall);
        if (_conferenceRoom.ParticipantCount != 1 || !IncomingCall.CallState.IsInCall()) return;

        HangUpIncomingCall();
        CallOnCompleted(true);
    }

    /// <summary>
    /// Returns null without creating a call when the session has no other call for the incoming
    /// one. The dial info pairs the member number with that other call's caller ID.
    /// </summary>
    private VoIP.IPBXCall? CreateCall(string dialNumber, out VoIP.Destination destination) {
        destination = new VoIP.Destination(dialNumber);
        var otherCall = CallManager.SessionContainer.GetOtherCall(IncomingCall);

        if (otherCall == null) 
            return null;
        var dialInfo = new VoIP.DialInfo(dialNumber, otherCall.DialInfo.CallerID);

        // The member call offers the caller's media types; an empty list falls back to PCMU alone,
        // so the dial parameters always hold at least one codec.
        var dialedMediaTypes = IncomingCall.Media.SupportedMediaTypes.ToList();
        if (dialedMediaTypes.Count == 0) {
            dialedMediaTypes.Add(Media.MediaType.PCMU);
        }

        var callParameters = new Ozeki.VoIP.DialParameters(dialInfo);
        callParameters.MediaTypes = dialedMediaTypes;

        // The state handler is attached and the call tracked before this method returns, so the
        // call is already handled by the time RouteCall starts it.
        var outgoingCall = _pbxCallFactory.CreateServerCall(OwnerExtension, callParameters);
        RegisterOutGoingCall(outgoingCall);
        OutgoingCalls.Add(outgoingCall);

        return outgoingCall;
    }

    /// <summary>
    /// Dials the next number of NumbersToDial for which a call can be created.
    /// </summary>
    /// <returns><c>true</c> if there were any number to call, otherwise <c>false</c>.</returns>
    protected bool TryCallNextMember() {
        // The session is looked up on every call so that RouteCall has the master and session IDs
        // for the fork.
        GroupSession = CallManager.SessionContainer.GetSession(IncomingCall);

        // Each number is removed before CreateCall runs, so a number that yields no call is
        // skipped and never retried. The loop returns false once the list is empty or the caller
        // has hung up; in the second case the remaining numbers stay in the list.
        while (true) {
            if (NumbersToDial.Count == 0 || IncomingCall.CallState.IsCallEnded()) {
                if (NumbersToDial.Count == 0) {
                    OzLogger.Log(LogSource, LogLevel.Info, "No more members in group. ExtensionID: '" + OwnerExtension.ExtensionID + "'");
                }
                return false;
            }

            var dialNumber = NumbersToDial[0];
            NumbersToDial.RemoveAt(0);

            var outgoingCall = CreateCall(dialNumber, out VoIP.Destination destination);
            if (outgoingCall == null) 
                continue;

            var uniqueCallID = Common.UniqueIdGenerator.GenerateId();
            if (GroupSession != null) {
                GroupSession.Log(string.Format("at \"Group {0}\" forked to call \"{1}\"", OwnerExtension.ExtensionID, uniqueCallID));
            }
            RouteCall(outgoingCall, destination, uniqueCallID);
            return true;
        }
    }

    /// <summary>
    /// Calls all extensions provided in call parameters
    /// </summary>
    /// <returns><c>true</c> if any call was created, otherwise <c>false</c></returns>
    protected bool TryCallAllMember() {
        // Every call is created before any is routed, so that one session log line can list all
        // fork IDs joined by commas.
        var outgoingCalls = new List<Tuple<VoIP.IPBXCall, VoIP.Destination, string>>();
        GroupSession = CallManager.SessionContainer.GetSession(IncomingCall);

        foreach (var dialNumber in NumbersToDial) {
            var outgoingCall = CreateCall(dialNumber, out VoIP.Destination destination);
            if (outgoingCall != null) {
                outgoingCalls.Add(new Tuple<VoIP.IPBXCall, VoIP.Destination, string>(outgoingCall, destination, Common.UniqueIdGenerator.GenerateId()));
            }
        }

        var callIds = outgoingCalls.Select( item => item.Item3);
        var uniqueIDs = string.Join(",", callIds);

        if (GroupSession != null) {
            GroupSession.Log(string.Format("at \"Group {0}\" forked to call \"{1}\"", OwnerExtension.ExtensionID, uniqueIDs));
        }

        foreach (var callItem in outgoingCalls) {
            RouteCall(callItem.Item1, callItem.Item2, callItem.Item3);
        }

        // Returns false only when no call could be created; by then any call that was created has
        // already been routed.
        if (outgoingCalls.Count < 1) {
            OzLogger.Log(LogSource, LogLevel.Info, "No more members in group. ExtensionID: '" + OwnerExtension.ExtensionID + "'");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The root call is answered first. Without a conference, the answering member is taken out of
    /// OutgoingCalls before the hang-up sweep so that it survives; the root call is then
    /// attended-transferred to it and the group completes with success. With a conference, the
    /// first answer puts the caller in the room and starts mixing, and each answer adds that
    /// member.
    /// </summary>
    protected virtual void OnMemberAnswered(VoIP.ICall outgoingCall) {
        OzLogger.Log(LogSource, LogLevel.Info, "Member answered in group. ExtensionID: '" + OwnerExtension.ExtensionID + "' CallerID: '" + outgoingCall.DialInfo.CallerID + "'");
        var incomingCall = GetRootGroupCall();
        incomingCall.Answer();
        if (_conferenceRoom == null) {
            OutgoingCalls.TryRemove(outgoingCall);
            HangUpOutGoingCalls();
            incomingCall.AttendedTransfer(outgoingCall);
            CallOnCompleted(true);
            return;
        }
        if (_conferenceRoom.ParticipantCount == 0) {
            _conferenceRoom.AddToConference(IncomingCall);
            _conferenceRoom.StartConferencing();
        }
        _conferenceRoom.AddToConference(outgoingCall);
    }

    /// <summary>
    /// NumbersToDial is cleared as well, so any later TryCallNextMember finds nothing left to dial.
    /// </summary>
    protected void HangUpOutGoingCalls() {
        foreach (var callItem in OutgoingCalls) {
            if (callItem == null) continue;
            OzLogger.Log(LogSource, LogLevel.Debug, "Hanging up child call. CallerID: '" + callItem.DialInfo.CallerID + "'");
            UnregisterOutGoingCall(callItem);
            callItem.HangUp();
        }
        OutgoingCalls.Clear();
        NumbersToDial.Clear();
    }

    /// <summary>
    /// Hangs up the incoming call when it is necessary.
    /// </summary>
    /// <remarks>The incoming call is hung up if it is in call or ringing.</remarks>
    protected void HangUpIncomingCall() {
        if (IncomingCall == null) {
            return;
        }

        // Calls that have ended or are still in setup are left alone. A caller still ringing is
        // rejected instead of hung up.
        if (!IncomingCall.CallState.IsInCall() && !IncomingCall.CallState.IsRinging()) {
            return;
        }

        OzLogger.Log(LogSource, LogLevel.Debug, "Hanging up incoming call. CallerID: '" +  IncomingCall.DialInfo.CallerID + "'");

        // Call is ringing
        if (IncomingCall.CallState.IsRinging()) {
            IncomingCall.Reject();
            return;
        }

        IncomingCall.HangUp();
    }

    private void UnregisterOutGoingCall(VoIP.ICall outgoingCall) {
    }

    private void RegisterOutGoingCall(VoIP.ICall? outgoingCall) {
        if (outgoingCall == null) {
            return;
        }
        outgoingCall.CallStateChanged += OutgoingCallStateChanged;
    }

    /// <summary>
    /// Detaches from the caller and hangs up every remaining member call; subclass overrides
    /// release their own resources and then call this.
    /// </summary>
    protected virtual void Dispose() {
        if (IncomingCall != null) {
            IncomingCall.CallStateChanged -= IncomingCallOnCallStateChanged;
        }
        HangUpOutGoingCalls();
    }        

    public event EventHandler<Media.VoIPEventArgs<bool>>? OnCompleted;

    private readonly object _sync = new object();
    private int _isCompleted;
    /// <summary>
    /// Interlocked.Exchange lets only the first call through, so Dispose and OnCompleted run once
    /// even when the caller's end and a member's end overlap.
    /// </summary>
    protected virtual void CallOnCompleted(bool success) {
        if (Interlocked.Exchange(ref _isCompleted, 1) != 0) {
            return;
        }

        Dispose();
        OnCompleted.Raise(this, new Media.VoIPEventArgs<bool>(success));
    }

    #region Routing

    /// <summary>
    /// Routes the member call inside the caller's group session. GroupSession is read here after
    /// TryCallNextMember or TryCallAllMember has set it.
    /// </summary>
    private void RouteCall(VoIP.IPBXCall pbxCall, VoIP.Destination destination, string uniqueId) {
        this.CallManager.RouteSessionCall(pbxCall, GroupSession!.MasterSessionID, GroupSession.SessionID, uniqueId);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Returns the root call only when the given call is one this group placed, matched by CallID;
    /// for any other call it returns null.
    /// </summary>
    public VoIP.ICall? GetFirstGroupCall(VoIP.ICall outgoingCall) {
        return OutgoingCalls.Any(call => call.CallID == outgoingCall.CallID) ? GetRootGroupCall() : null;
    }

    /// <summary>
    /// If the session's other call has an owner that implements IOzMainCallGetter, that owner
    /// resolves the main call; otherwise the incoming call itself is treated as the root.
    /// </summary>
    protected VoIP.ICall GetRootGroupCall() {
        var otherCall = CallManager.SessionContainer.GetOtherCall(IncomingCall);
        if (otherCall != null && otherCall.Owner is IOzMainCallGetter callGetter && otherCall is VoIP.ICall main) {
            return callGetter.GetMainCall(main);
        }

        return IncomingCall;
    }

    /// <summary>
    /// Dials the first member that can be reached; if none can be dialed, both sides are cleaned up
    /// and the group completes with failure.
    /// </summary>
    public virtual void Start() {
        if (IsStarted) {
            return;
        }
        IsStarted = true;

        if (!TryCallNextMember()) {
            OzLogger.Log(LogSource, LogLevel.Warning, $"No one was called from group. ExtensionID: '{OwnerExtension.ExtensionID}'");
            HangUpOutGoingCalls();
            HangUpIncomingCall();
            CallOnCompleted(false);
        }
    }
    #endregion
}
}

// Stand-in for the absent VoIP SDK: the states, results and options the phone system names.
namespace Ozeki.VoIP
{
    public enum CallState
    {
        Setup, InProgress, Ringing, Queued, Answered, InCall, LocalHeld, RemoteHeld, DuplexNoMedia,
        InCoverageAreaAnswer, Busy, NotFound, Rejected, Cancelled, Failed, Error, CallError, Completed, Rerouted
    }

}

namespace Ozeki
{
    using Ozeki.VoIP;

    public static class CallStateEx
    {
        public static bool IsCallEnded(this CallState state)
        {
            return state >= CallState.Busy;
        }

        public static bool IsRinging(this CallState state)
        {
            return state == CallState.Ringing || state == CallState.Queued;
        }

        public static bool IsInCall(this CallState state)
        {
            return state == CallState.Answered || state == CallState.InCall || state == CallState.LocalHeld
                || state == CallState.RemoteHeld || state == CallState.DuplexNoMedia;
        }

        public static bool IsInSetupCall(this CallState state)
        {
            return state == CallState.Setup || state == CallState.InProgress;
        }

        public static bool IsHeld(this CallState state)
        {
            return state == CallState.LocalHeld || state == CallState.RemoteHeld;
        }

        /// <summary>The state's display name (its OzA_NiceTypeName, else the member name).</summary>
        public static string NiceTypeName(this CallState state)
        {
            return state.Get();
        }
    }

    public static class TransferStateEx
    {
        public static bool IsTransferFailed(this TransferState state)
        {
            return state == TransferState.Failed;
        }
    }

    public enum SessionState
    {
        Initial, DialingCall, ReceivingCall, InCall, Hold, Transferred, Busy, Cancelled, CallFailed, HangingUp, ClosingCall
    }

    public static class SessionStateEx
    {
        public static bool IsInCall(this SessionState state)
        {
            return state == SessionState.InCall || state == SessionState.Hold;
        }

        public static bool IsHeld(this SessionState state)
        {
            return state == SessionState.Hold;
        }

        public static bool IsRinging(this SessionState state)
        {
            return state == SessionState.DialingCall || state == SessionState.ReceivingCall;
        }

        public static bool IsCompleted(this SessionState state)
        {
            return state == SessionState.ClosingCall || state == SessionState.HangingUp;
        }

        public static bool IsSessionEndedWithError(this SessionState state)
        {
            return state == SessionState.Busy || state == SessionState.Cancelled || state == SessionState.CallFailed;
        }

        public static bool IsSessionEnded(this SessionState state)
        {
            return state.IsCompleted() || state.IsSessionEndedWithError() || state == SessionState.Transferred;
        }
    }
}

namespace Ozeki.VoIP
{

    public enum CallParty { Caller, Callee, Local, Remote, CALLER = Caller, CALLEE = Callee }

    public enum RoutingResultStatus
    {
        Connect, Redirection, Reject, DialEmpty, DialplanAbort, DialplanDestinationError, ExtensionNotFound,
        ExtensionNotAvailable, MaxDepthReached, LoopDetected, Error
    }

    public enum RoutingResultType { Extension, ClientRedirection, Disconnect }
    public enum RoutingState { Calling, Busy, NotFound, Error }
    public enum ExtensionStatus { Available, Busy, NotFound, Unreachable }
    public enum RegState { NotRegistered, RegistrationRequested, RegistrationSucceeded, RegistrationFailed, UnregRequested, Error }
    public enum RegisterStatus { OK, Unauthorized, Forbidden, IntervalTooBrief, InternalServerError }
    public enum RegError { NoError, ConnectionError, AuthenticationError, Timeout }
    public enum CallType { Audio, Video }
    public enum CallError { NoError, NotFound, Rejected, Timeout, ConnectionError, NoCodec }
    public enum SessionMode { Direct, Relayed }
    public enum TransferState { Requested, Accepted, Connected, Failed }
    public enum KeepAliveMode { NONE, REGISTER, OPTIONS }
    public enum RedirectionType { MovedTemporarily, MovedPermanently }
}

namespace Ozeki.Media
{
    public enum CodecMediaType { Audio, Video }
}

namespace Ozeki.Network
{
    public enum NatTraversalMethod { None, STUN, TURN, Manual, Disabled = None }
}

namespace Ozeki.Common
{
    // 174's call settings name it Ozeki.Common.SRTPMode
    public enum SRTPMode { None, Prefer, Force, Security_None = None }
}

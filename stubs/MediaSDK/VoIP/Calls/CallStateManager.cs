// Stand-in for the absent VoIP SDK: the state manager of a PBX call leg, which tells why a call
// ended as it did (the database calls write it into the row of a failed call). The stand-in's call
// legs keep only their state, so the error is read from the state the call ended in.
namespace Ozeki.VoIP
{
    public class CallStateManager
    {
        /// <summary>The SIP reason phrase of the state; the stand-in's call legs keep none.</summary>
        public string ReasonOfState { get; private set; }
        public CallError CallError { get; private set; }

        public CallStateManager(CallState state)
        {
            CallError = ErrorOf(state);
        }

        static CallError ErrorOf(CallState state)
        {
            switch (state)
            {
                case CallState.NotFound: return CallError.NotFound;
                case CallState.Busy:
                case CallState.Rejected: return CallError.Rejected;
                case CallState.Error: return CallError.ConnectionError;
                default: return CallError.NoError;
            }
        }
    }

    public static class CallStateManagerExtensions
    {
        extension(IPBXCall call)
        {
            public CallStateManager CallStateManager => new CallStateManager(call.CallState);
        }

        extension(CallError)
        {
            /// <summary>The SDK's name of "no error" in the PBX's callers.</summary>
            public static CallError None => CallError.NoError;
        }
    }
}

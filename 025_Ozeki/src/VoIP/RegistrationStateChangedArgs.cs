/*
 * Event data for a registration state change, carrying the previous and new state, the status
 * code, the reason phrase and an error kind. Its setters are internal, but the public extension
 * methods below let any caller fill or adjust an instance after creating it.
 */
using System;

namespace Ozeki.VoIP
{
    public class RegistrationStateChangedArgs : EventArgs
    {
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
        public RegState PrevState { get; internal set; }
        public RegState State { get; internal set; }
        public RegError Error { get; internal set; }

        public RegistrationStateChangedArgs()
        {
        }

        /// <summary>
        /// Optional arguments default to status code 0, no reason and RegError.NoError, so a plain
        /// state transition needs only the two states.
        /// </summary>
        public RegistrationStateChangedArgs(RegState prevState, RegState state, int statusCode = 0, string reason = null, RegError error = RegError.NoError)
        {
            PrevState = prevState;
            State = state;
            StatusCode = statusCode;
            ReasonPhrase = reason;
            Error = error;
        }
    }

    public static class ExRegistrationStateChangedArgs
    {
        public static void SetStatusCode(this RegistrationStateChangedArgs args, int statusCode)
        {
            args.StatusCode = statusCode;
        }
        public static void SetReasonPhrase(this RegistrationStateChangedArgs args, string value)
        {
            args.ReasonPhrase = value;
        }
        public static void SetPrevState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.PrevState = value;
        }
        public static void SetState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.State = value;
        }
        public static void SetError(this RegistrationStateChangedArgs args, RegError value)
        {
            args.Error = value;
        }
    }
}

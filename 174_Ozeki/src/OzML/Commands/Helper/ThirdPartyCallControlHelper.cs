using System;
using Ozeki.PBX;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands.Helper
{
}

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Parameter checks of the third party call control commands: the session a command acts on
    /// (by CallId, else the call of the context) and the party it acts on.
    /// </summary>
    public static class ThirdPartyCallControlHelper
    {
        /// <summary>
        /// The session of callId, or without callId the session of the context's call. Ok when
        /// found; a missing CallId gives InvalidParameter, an unknown one CallNotFound.
        /// </summary>
        public static OzApi_CommandResultStandard FindSession(OzApi_Context contextInput, string callId, string commandName, out ISession session)
        {
            session = null;
            var context = contextInput as OzApi_ContextPbx;
            if (string.IsNullOrEmpty(callId))
            {
                if (context != null)
                {
                    session = context.Session;
                }
                if (session == null)
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                        string.Format("Missing or invalid parameter '{0}' for command '{1}'", "CallId", commandName));
                }
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            }

            var callManager = OzPbxCallManager.Instance;
            session = callManager == null ? null : callManager.SessionContainer.GetSession(callId);
            if (session == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CallNotFound,
                    string.Format("Call '{0}' not found for command '{1}'", callId, commandName));
            }
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
        }

        /// <summary>
        /// Reads caller, callee or all (any case). An empty value is an error when required,
        /// else it means the caller.
        /// </summary>
        public static OzApi_CommandResultStandard ParsePartyParam(string party, string commandName, bool required, out SessionParty result)
        {
            result = SessionParty.Caller;
            if (string.IsNullOrEmpty(party))
            {
                if (required)
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                        string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Party", commandName));
                }
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            }
            if (!Enum.TryParse(party.Trim(), true, out result) || !Enum.IsDefined(typeof(SessionParty), result))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Party", commandName));
            }
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
        }
    }
}

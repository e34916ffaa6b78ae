/*
 * Forwards a ringing call to another number. OnStarted finds the call's session in one of two
 * ways: by CallId through the call manager's session container, or, when CallId is empty, from the
 * session of a PBX context. It then asks that session to forward to Destination. The call manager
 * is taken from a singleton in the constructor. Every path that reaches the end logs the attempt
 * and signals completion, whether or not a session was found.
 */
using System.Collections.Generic;
using Ozeki.PBX;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// The "ForwardCall" command forwards a call by ID to another number while it's still in ringing state.
    /// </summary>
    [OzA_NiceTypeName("ForwardCall")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The ForwardCall command forwards a call by ID to another number while it's still in ringing state.", Description100 = "If the boss is on a meeting and he gets a call but can't answer it. Then the call will be forwarded to the secretary.")]
    [OzA_Example(Title="Simple example", Description="This forwards the call to extension number 500.", 
                 ExampleCode = 
        "<Response>\r\n" +
        "    <Forward Destination='500'></Forward>\r\n" +
        "</Response>")]
    internal class OzApi_Command_ForwardCall : OzApi_Command_Abstract
    {
        /// <summary>
        /// Set once in the constructor from the PBX call manager singleton. It is used only to look
        /// up sessions by ID.
        /// </summary>
        private ICallManager callManager;

        /// <summary>
        /// ID of the call which will be forwarded. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.
        /// </summary>
        [OzA_Api_Param("CallId", "The ID of the call which will be forwarded. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.", "345fad34", false, false)]
        public string CallId { get; set; }

        /// <summary>
        /// Destination to forward the call.
        /// </summary>
        [OzA_Api_Param("Destination", "The number where the call will be forwarded to.", "500", true, false)]        
        public string Destination { get; set; }

        /// <summary>
        /// Constructor of the ForwardCall class.
        /// </summary>
        public OzApi_Command_ForwardCall()
        {
            this.callManager = OzPbxCallManager.Instance;
        }

        /// <summary>
        /// Name of command.
        /// </summary>
        public override string Name
        {
            get { return "ForwardCall"; }
        }

        /// <summary>
        /// A short description about the command. 
        /// </summary>
        public override string Description
        {
            get { return "Forward a call by ID to another number during it's not answered."; }
        }

        /// <summary>
        /// True if the command can be used in OzML requests (eg. GetOzML). False, otherwise.
        /// </summary>
        public override bool RequestSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True if the command can be used in OzML responses (eg. PlayTTS). False, otherwise.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True if the command requires a call related to it.
        /// </summary>
        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// Category of the command.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get
            { return OzApi_CommandCategory.ThirdPartyCallControl; }
        }

        /// <summary>
        /// A list of result codes that may occur during execution of the command.
        /// Can be used to provide documentation for the API in run-time.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.CallNotFound }; }
        }

        /// <summary>
        /// Called when command is started.
        /// </summary>
        /// <param name="contextInput">Context of command.</param>
        /// <returns>Result of the execution of this command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // The as-cast gives null for a context that is not a PBX context. That case is treated
            // below as having no session.
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;

            ISession session = null;
            // Without a CallId, the command falls back to the call its context is attached to. If
            // there is none, it stops with MissingOrInvalidParameter before logging or completing.
            if (string.IsNullOrEmpty(CallId))
            {
                if (context != null)
                {
                    session = context.Session;
                }
                if (session == null)
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "callid", "Forward"));
                }
            }
            else
            {
                // An explicit CallId always takes precedence over the context's own session.
                session = callManager.SessionContainer.GetSession(CallId);
            }

            OzApi_CommandResultStandard ret; 
            if(session == null)
            {
                // This branch is reachable only with a non-empty CallId that matched no session,
                // so the message always contains an ID.
                ret = new OzApi_CommandResultStandard(OzApi_ResponseCodes.CallNotFound, "Call not found with ID '" + CallId + "'");
            }
            else
            {
                // The forward is requested on the session, and the result is Success as soon as
                // this call returns.
                session.Forward(Destination);
                ret = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
            }

            // The log entry is written whether or not a session was found. When the context's
            // session was used, CallId is empty in the log text.
            OzLogger.Log(contextInput.User.LogSource, LogLevel.Debug, contextInput + " - Forwarding call to " + Destination + ", call ID: " + CallId);
            // Completion is signalled synchronously, so the command finishes within the same call
            // that started it.
            OnCompleted(false);
            return ret;
        }

        /// <summary>
        /// Example request header which shows what parameters this command contains. Can be used in other applications to execute this command.
        /// </summary>
        public override string GetExampleRequestHeader()
        {
            // Returns a fixed sample request that shows how the command name and its parameters
            // are placed in a query string.
            return "https://127.0.0.1:9508/api?command=ForwardCall&CallId=Nt3uh&Destination=104&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

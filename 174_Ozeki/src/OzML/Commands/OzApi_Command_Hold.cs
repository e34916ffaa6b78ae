#region

using System.Collections.Generic;
using Ozeki.OzML.Commands.Helper;
using Ozeki.PBX;
using Ozeki.VoIP;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the Hold command. 
    /// </summary>
    [OzA_NiceTypeName("Hold")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResultStandard))]
    [OzA_Description("The Hold command is used to put both legs of the call into Hold state.",
        Description100 =
            "You can only change back the callstates to InCall state with Unhold command. " +
            "<a href=\"http://www.docs.example/call-states.html\" target=\"_blank\">Find out what kind of CallStates a call can have.</a>",
        Description1000 =
            "If a decision needs to be made about the call, it's advised to put both parties to Hold state with this command. " +
            "And after the decision has been made you can set the call back to InCall state, transfer the parties or hang it up.")]
    [OzA_Example(
        Title = "Simple example",
        Description = "1st the speak engine says to all participants: 'This call will be put on hold'. Then it puts the call on hold.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Speak Party=\"all\">This call will be put on hold</Speak>\r\n" +
            "    <Hold></Hold>\r\n" +
            "</Response>")]
    class OzApi_Command_Hold : OzApi_Command_Abstract
    {
        #region Constants

        /// <summary>
        /// Same script as the attribute example; the attribute copy is the one shown in the
        /// documentation.
        /// </summary>
        private const string simpleExample =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Speak Party=\"all\">This call will be put on hold</Speak>\r\n" +
            "    <Hold></Hold>\r\n" +
            "</Response>";

        private const string usedInNotify =
            "Hold command is used in OzML responses to this notification: CallChanged, RecordCompleted.";

        #endregion

        /// <summary>
        /// <i>Optional</i>: Id of the call to hold. If this command is in a response to a call notification, this parameter will be the Id of that call and can be omitted.
        /// </summary>
        [OzA_Api_Param("CallId", "ID of the call to hold. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.", "345fad34")]
        public string CallId { get; set; }

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "Hold";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Put on hold a call which is in in-call state by ID.";

        /// <summary>
        /// Gets the value if the command can be built in request as an element.
        /// </summary>
        public override bool RequestSupported => true;

        /// <summary>
        ///  Gets the value if the command can be built in response as an element.
        /// </summary>
        public override bool ResponseSupported => true;

        /// <summary>
        /// Gets if the command needs a call to run.
        /// True if yes.
        /// </summary>
        public override bool NeedCall => false;

        /// <summary>
        /// Gets the category of the command. Command categories are used in the Response Code Configuration partial view.
        /// </summary>
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        /// <summary>
        /// Gets the possible responses of the command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses =>
            new List<OzApi_ResponseCodes>()
            {
                OzApi_ResponseCodes.ExtensionNotRegistered_601
            };

        /// <summary>
        /// This function is called when the command starts.
        /// </summary>
        /// <param name="context">Context of the command, it contains information about the OzML process in which the command is called, caller, etc.</param>
        /// <returns>The result of the command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Hold always resolves the target through the third-party lookup, even when the
            // command runs inside a call, unlike Hangup which uses the context call first.
            OzApi_CommandResultStandard error = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out var session);
            // A non-Ok_200 code means no usable session was found, so session is not touched.
            if (error.Code != (int)OzApi_ResponseCodes.Ok_200)
            {
                return error;
            }

            // Only an exact InCall state is put on hold; any other state, including one already on
            // hold, is skipped silently.
            if (session.SessionState == SessionState.InCall)
            {
                OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Putting session into hold");

                // Per the command description, both legs go on hold; returning to InCall needs the
                // Unhold command.
                session.Hold();
            }

            // Ok_200 is reported even when the state check skipped the hold, so callers cannot
            // tell from the result whether it happened.
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok_200);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=Hold&CallId=Nt3uh&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

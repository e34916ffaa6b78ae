#region

using System.Collections.Generic;
using Ozeki.OzML.Commands.Helper;
using Ozeki.PBX;
using Ozeki.VoIP;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the Hangup command. 
    /// </summary>
    [OzA_NiceTypeName("Hangup")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResultStandard))]
    [OzA_Description("The <B>Hangup</B> command is used to disconnect a call.",
        Description100 = "If the OzML code of the call reaches its end, it hangs up automatically.",
        Description1000 =
            "It is best used if you want to hang the call up after a given menu point. " +
            "For example: 'Congratulation! You subscribed to the golden package. Goodbye!' " +
            "and then it hangs up. It also can be used by phone companies to " +
            "hang up calls if the client has no more money in his phone account." +
            "<br><b>Note:</b> CallId is only considered in case of third party call control.")]
    [OzA_Example(
        Title = "Simple example of extension control",
        Description = "One second passes then the speak engine says: 'Your call will be hanged up in 5 seconds.'. " +
                      "After this 5 second passes and the phone is hanged up.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Delay>1</Delay>\r\n" +
            "    <Speak>Your call will be hanged up in 5 seconds.</Speak>\r\n" +
            "    <Delay>5</Delay>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>")]
    [OzA_Example(
        Title = "Detailed example of extension control",
        Description =
            "This speaks the 2 sentences between the &lt;InitialCommands>&lt;/InitialCommands> nodes repeatedly with " +
            "a 2 second delay and scans the pressed numbers at the same time.<br>" +
            "By pressing 1 it will say: 'Congratulation! You subscribed to the silver package. Goodbye!' and hangs up.<br>" +
            "By pressing 2 it will say: 'Congratulation! You subscribed to the golden package. Goodbye!' and hangs up.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <UserInput timeout=\"2\" repeat=\"true\">\r\n" +
            "        <InitialCommands>\r\n" +
            "            <Speak>To subscribe to the silver package, press 1.</Speak>\r\n" +
            "            <Speak>To subscribe to the golden package, press 2.</Speak>\r\n" +
            "        </InitialCommands>\r\n" +
            "        <Inputs>\r\n" +
            "           <Input key=\"1\">\r\n" +
            "                <Speak>Congratulation! You subscribed to the silver package. Goodbye!</Speak>\r\n" +
            "                <Hangup></Hangup>\r\n" +
            "            </Input>\r\n" +
            "            <Input key=\"2\">\r\n" +
            "                <Speak>Congratulation! You subscribed to the golden package. Goodbye!</Speak>\r\n" +
            "                <Hangup></Hangup>\r\n" +
            "            </Input>\r\n" +
            "        </Inputs>\r\n" +
            "    </UserInput>\r\n" +
            "</Response>")]
    [OzA_Example(
        Title = "Simple example of third party call control",
        Description = "Hangs up the call.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>")]
    [OzA_Example(
        Title = "Detailed example of third party call control",
        Description = "At first the speak engine says to all participants of the call: 'Call ID 23Xdz7 and your call will be hanged up.'. " +
                      "Then it says to all participants of call ID 23Xdz7: 'This call will be hanged up.'. " +
                      "Then call ID 23Xdz7 and the actual call (the call ID which was in the <a href=\"http://www.docs.example/notifications.html\" target=\"_blank\">CallChanged notification</a>) is hanged up.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Speak Party=\"all\">Call ID 23Xdz7 and your call will be hanged up.</Speak>\r\n" +
            "    <Speak Party=\"all\" CallId=23Xdz7>This call will be hanged up.</Speak>\r\n" +
            "    <Hangup CallId=\"23Xdz7\"></Hangup>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>")]
    class OzApi_Command_Hangup : OzApi_Command_Abstract
    {
        #region Constants

        // Mirrors the first example in the class attributes; the attribute text is the copy that
        // appears in the documentation.
        private const string simpleExampleEC_1 =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Delay>1</Delay>\r\n" +
            "    <Speak>Your call will be hanged up in 5 seconds.</Speak>\r\n" +
            "    <Delay>5</Delay>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>";

        // Same script as simpleExampleEC_1 but without the closing Hangup, relying on the call
        // ending when the OzML reaches its end.
        private const string simpleExampleEC_2 =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Delay>1</Delay>\r\n" +
            "    <Speak>Your call will be hanged up in 5 seconds.</Speak>\r\n" +
            "    <Delay>5</Delay>\r\n" +
            "</Response>";

        private const string detailedExampleEC =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <UserInput timeout=\"2\" repeat=\"true\">\r\n" +
            "        <InitialCommands>\r\n" +
            "            <Speak>To subscribe to the silver package, press 1.</Speak>\r\n" +
            "            <Speak>To subscribe to the golden package, press 2.</Speak>\r\n" +
            "        </InitialCommands>\r\n" +
            "        <Inputs>\r\n" +
            "           <Input key=\"1\">\r\n" +
            "                <Speak>Congratulation! You subscribed to the silver package. Goodbye!</Speak>\r\n" +
            "                <Hangup></Hangup>\r\n" +
            "            </Input>\r\n" +
            "            <Input key=\"2\">\r\n" +
            "                <Speak>Congratulation! You subscribed to the golden package. Goodbye!</Speak>\r\n" +
            "                <Hangup></Hangup>\r\n" +
            "            </Input>\r\n" +
            "        </Inputs>\r\n" +
            "    </UserInput>\r\n" +
            "</Response>";

        private const string simpleExampleTPCC =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>";

        private const string detailedExampleTPCC =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Speak Party=\"all\">Call ID 23Xdz7 and your call will be hanged up.</Speak>\r\n" +
            "    <Speak Party=\"all\" CallId=23Xdz7>This call will be hanged up.</Speak>\r\n" +
            "    <Hangup CallId=\"23Xdz7\"></Hangup>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>";

        // Same wording as the note in the Description1000 attribute text; keep both in step if the
        // CallId rule changes.
        private const string Note = "<b>Note:</b> CallId is only considered in case of third party call control.";

        private const string usedInNotifyEC =
            "Hangup command is used in OzML responses to this notification: CallChanged, RecordCompleted.";

        private const string usedInNotifyTPCC =
            "Hangup command is used in OzML responses to this notification: GoTo, RecordCompleted, " +
            "DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";

        #endregion

        /// <summary>
        /// <i>Optional</i>: Id of the call to hangup. If this command is in a response to a call notification, this parameter will be the Id of that call and can be omitted.
        /// </summary>
        [OzA_Api_Param("CallId", "ID of the call to hangup. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.", "345fad34")]
        public string CallId { get; set; }

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "Hangup";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Hangs up the current API extension call or a call in progress by ID.";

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
        /// Gets the possible responses of the command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses =>
            new List<OzApi_ResponseCodes>()
            {
                OzApi_ResponseCodes.ExtensionNotRegistered_601
            };

        /// <summary>
        /// Gets the category of the command. Command categories are used in the Response Code Configuration partial view.
        /// </summary>
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.Misc;

        /// <summary>
        /// This function is called when the command starts.
        /// </summary>
        /// <param name="contextInput">Context of the command, it contains information about the OzML process in which the command is called, caller, etc.</param>
        /// <returns>The result of the command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // The cast yields null when the context is not a PBX context, and that case is sent to
            // the third-party branch below instead of failing here.
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
            // A call attached to the context means the command runs inside an extension call, so
            // CallId is ignored and that call is hung up directly.
            if (context != null && context.Call != null)
            {
                // Case of extension call

                OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Hangig up call");

                // Only this call is hung up; no session lookup is done, so a CallId given
                // alongside an extension call has no effect.
                context.Call.HangUp();
            }
            else
            {
                // Case of third party call control

                OzApi_CommandResultStandard error = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out var session);
                // Any code other than Ok_200 means no session could be resolved for CallId, and
                // session must not be used past this point.
                if (error.Code != (int)OzApi_ResponseCodes.Ok_200)
                {
                    // The lookup error goes back unchanged, so the caller sees the helper's code
                    // and message rather than a Hangup-specific one.
                    return error;
                }

                // Sessions that are not in a call state are left alone, yet the command still
                // reports success below.
                if (SessionStateEx.IsInCall(session.SessionState))
                {
                    // The hang-up goes through the session here, whereas the extension branch
                    // calls HangUp on the call object.
                    session.CloseWithHangUp();
                }
            }

            // Completion is signalled before the result is built on both success paths; the early
            // error return skips it.
            OnCompleted(false);
            // Ok_200 is returned whether or not a hang-up actually happened, for example when the
            // session was no longer in a call.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok_200);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            // A documentation sample only; the credentials and CallId are example values.
            return "https://127.0.0.1:9508/api?command=Hangup&CallId=Nt3uh&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

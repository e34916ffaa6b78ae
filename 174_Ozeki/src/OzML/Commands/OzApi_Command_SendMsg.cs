/*
 * Sends a text message from the current user to a named connection, tagged with the current call's
 * ID. It works only in a PBX context that has a call, and since RequestSupported is false it is
 * offered only in responses. The message is queued to the user's outgoing messages, and the
 * command completes at once with Success.
 */
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("SendMsg")]
    [OzA_Description("Sends a message to a specified connection.")]
    [OzA_Example(Title = "Simple example",
        Description = "This simple example shows how to send a message to admin@localhost. You will see this message in the inbox of admin@localhost.",
        ExampleCode = simpleExample)]
    [OzA_Example(Title = "Email example",
        Description = "This is a simple example about how to send a message to your_email@mail.com. In this case, the message will be sent to the Gmail client connection that will send an email containing 'Hello world!' to your_email@mail.com. To run this command successfully, you must have a Gmail client connection installed.",
        ExampleCode = emailExample)]
    public class OzApi_Command_SendMsg : OzApi_Command_Abstract
    {
        private const string simpleExample = 
"<Response>\r\n  <SendMsg ToConnection='admin@localhost'>Hello from IVR!</SendMsg>\r\n</Response>";

        private const string emailExample = "<Response>\r\n  <SendMsg ToConnection='gmail_client_1@localhost' ToAddress='your_email@mail.com'>Hello world!</SendMsg>\r\n</Response>";

        [OzA_Api_Param("ToConnection", "It determines the connection where the message will be sent.", "gmail_client_1@localhost", true, false)]
        public string ToConnection { get; set; }
        [OzA_Api_Param("ToAddress", "Some connections require a 'ToAddress' parameter. For example, the Gmail client connection sends the content of the message to the email address provided here.", "your_email@mail.com", false, false)]
        public string ToAddress { get; set; }
        [OzA_Api_Param("Text", "Content of the message to be sent", "Hello world!", true, false)]
        public string Text { get; set; }

        public override string Name => "SendMsg";
        public override string Description => "Sends a message to a specified connection.";
        public override bool RequestSupported => false;
        public override bool ResponseSupported => true;
        public override bool NeedCall => false;
        public override List<OzApi_ResponseCodes> Responses => new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.CommandNotExecuted };
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // The cast yields null for any non-PBX context. That case, or a context without a
            // call, returns CommandNotExecuted before any message is built.
            var context = contextInput as OzApi_ContextPbx;

            if(context == null || context.Call == null) {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CommandNotExecuted, "This command cannot be used here: " + Name);
            }

            // The current call's ID is passed along with the target connection, optional address
            // and text.
            var message = new OzMessage(context.User.ID, context.Call.CallID, ToConnection, ToAddress, Text);

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context + " - Sending message. " + message);
            context.User.Msg.Out(message);

            // Completes immediately after queuing; delivery is not awaited here.
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success, Name);
        }
    }
}

/*
 * Implements the Reject response command, which refuses an incoming call to an API extension
 * instead of answering it. OnStarted accepts only a PBX context carrying a call, rejects that call
 * if it is still ringing, and then completes at once. The command takes no parameters and lists no
 * response codes.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("Reject")]
    [OzA_Description("The Reject command rejects an incoming call to an API extension.",
                     Description100 = "It can be used only as first command in a response. <b>It has no parameters.</b>If a reject command is issued the phone won't be picked up and the OzML code won't run, otherwise the OzML code will run.",
                     Description1000 = "If you don't want somebody to call a number, he/she will be automatically rejected.")]
    [OzA_Example(Title = "Simple example", Description = "This rejects the incoming call.", ExampleCode = simpleExample)]
    public class OzApi_Command_Reject : OzApi_Command_Abstract
    {
        private const string simpleExample = "<?xml version=\"1.0\"?>\r\n" +
                                             "<Response>\r\n" +
                                             "    <Reject></Reject>\r\n" +
                                             "</Response>";

        private const string usedInNotify = "Reject command is used in OzML responses to these Api Extension Control notifications: " +
                                            "GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";

        #region Implementation of OzApi_Command

        public override string Name
        {
            get { return "Reject"; }
        }

        public override string Description
        {
            get { return "Rejects an incoming call to an API extension. It can be used only as first command in a response."; }
        }

        /// <summary>
        /// False means the command is valid only inside OzML responses, not as a direct request.
        /// </summary>
        public override bool RequestSupported
        {
            get { return false; }
        }

        public override bool ResponseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True marks the command as one that needs a call to act on; OnStarted also checks for one
        /// itself.
        /// </summary>
        public override bool NeedCall
        {
            get { return true; }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                // Deliberately empty: the command defines no specific response codes.
                var list = new List<OzApi_ResponseCodes>
                {
                    
                };
                return list;
            }
        }

        public override OzApi_CommandCategory Category
        {
            get
            {
                return OzApi_CommandCategory.ThirdPartyCallControl;
            }
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            var context = contextInput as OzApi_ContextPbx;
            // Without a PBX context and a call there is nothing to reject, so the method returns
            // an error whose message names the command.
            if (context == null || context.Call == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknow_command_for_current_state_machine,
                                                       "This command cannot be used here: " + Name);
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context + " - Rejecting call");
            // Only a ringing call is rejected. An answered or ended call is left alone, and the
            // command still completes with success.
            if (context.Call.CallState.IsRinging())
            {
                context.Call.Reject();
            }

            // Completes immediately, because rejecting a call has nothing to wait for.
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Execution_succesfully);
        }

        #endregion
    }
}

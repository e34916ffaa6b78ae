/*
 * Implements AttendedTransfer, which joins the call named by TransferredCallId to the call named
 * by TargetCallId. ThirdPartyCallControlHelper.FindSession turns each ID into a session, and the
 * result of the first failing lookup is returned as it is. Only when both lookups succeed is the
 * transfer issued on the transferred session, the command completed and Success returned. It is
 * flagged as usable both in requests and inside OzML responses.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("AttendedTransfer")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The AttendedTransfer command transfers the call during the conversation, before transferring, the transferor must call the target party, while the transfered party changes from InCall state to Hold state.",
        Description100="(<a href=\"http://www.voip-docs.example/voip-milyen-t-pus-v-laszok-rkezhetnek-a-listactivecalls-parancsra-587.html\" target=\"_blank\">Find out what kind of CallStates a call can have.</a>) " +
                    "When the command is initiated the transferor leaves both calls and the transfered party and target party will be connected.", 
        Description1000="It is used if a client calls the secretary and would like to talk with the boss. 1st the secretary calls the boss using and if the boss accepts the client then he/she will be attended transfered to the boss and the receptionist leaves the call.")]
    [OzA_Example(Title="Simple example", 
            Description="1st the speak engine says to all participants: 'The caller will be attended transfered to call ID HL1bE.'. " + 
                        "Then it transfers the caller to call ID HL1bE.", 
            ExampleCode=simpleExample)]
    class OzApi_Command_AttendedTransfer : OzApi_Command_Abstract
    {
        const string simpleExample =
            "<Response>\r\n" +
                    "    <Speak Party='all'>The caller will be attended transfered to call ID HL1bE.</Speak>\r\n" +
                    "    <AttendedTransfer TargetCallId='HL1bE' TransferorParty='caller'/>\r\n" +
                "</Response>";

		/// <summary>
		/// Marked as not required by its attribute; of the two lookups, only the one for this ID is
		/// handed the current context.
		/// </summary>
		[OzA_Api_Param("TransferredCallId", "The ID of the call who will be transferred. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.", "345fad34", false)]
        public string TransferredCallId
        {
            get;
            set;
        }

        [OzA_Api_Param("TargetCallId", "The ID of the call where the participant will be transferred to.", "355dsc10", true)]
        public string TargetCallId
        {
            get;
            set;
        }

		public override string Name
		{
			get
			{
				return "AttendedTransfer";
			}
		}

		public override string Description
		{
			get
			{
				return "Attended transfers a call to another call by ID.";
			}
		}

		public override bool RequestSupported
		{
			get
			{
				return true;
			}
		}

        public override bool ResponseSupported
        {
            get
            {
                return true;
            }
        }

        public override bool NeedCall
        {
            get
            {
                return false;
            }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>()
                {
					OzApi_ResponseCodes.FailedToTransferCall					
                };
            }
        }

        public override OzApi_CommandCategory Category
        {
            get
            {
                return OzApi_CommandCategory.ThirdPartyCallControl;
            }
        }

		public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
		{
			OzApi_CommandResultStandard returned;
			Ozeki.VoIP.ISession session;
			// The first lookup receives the context while the second receives null, so only the
			// transferred call can be taken from the context; TargetCallId must identify its call
			// on its own.
			returned = ThirdPartyCallControlHelper.FindSession(context, TransferredCallId, this.Name, out session);
			// Any code other than Success is passed back to the caller unchanged, and no transfer
			// is attempted.
			if (returned.Code != (int)OzApi_ResponseCodes.Success)
				return returned;

			Ozeki.VoIP.ISession session2;
			returned = ThirdPartyCallControlHelper.FindSession(null, TargetCallId, this.Name, out session2);
			if (returned.Code != (int)OzApi_ResponseCodes.Success)
				return returned;

			OzLogger.Log(context.User.LogSource, LogLevel.Info, context.ToString() + " - Attended transfer");
			// Asks the transferred session to transfer to the target's session ID; OnCompleted is
			// called as soon as this call returns.
			session.AttendedTransfer(session2.SessionID);
			OnCompleted();

			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
		}

        /// <summary>
        /// Returns a sample HTTP request URL with both call IDs and login parameters in the query
        /// string.
        /// </summary>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=AttendedTransfer&" +
                         "TransferredCallId=Nt3uh&" +
                         "TargetCallId=1U52GN&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

/*
 * Sends DTMF keys to the caller, the callee or both on an existing session. OnStarted parses Party
 * and finds the session by CallId or from the context. It converts every key character before
 * anything is sent, so one bad character rejects the whole command. It then returns Success at
 * once while a background task plays the keys with a fixed pause and finally calls OnCompleted.
 */
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("SendDTMF")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The SendDTMF command is used to send a DTMF message to a chosen participant of the conversation. ",
     Description100 = "The target can be the caller, the callee or all participants. This can be useful in case of IVR systems.")]
    [OzA_Example(Title = "Simple example",
        Description = "For the caller 0 1 2 3 4 # keys are sent in DTMF.",
        ExampleCode = simpleExample)]
    [OzA_Example(Title = "Detailed example",
        Description = "1st the speach engine says to the caller: 'You will get dtmf keys 123.'. For the caller 1 2 3 keys are sent in DTMF. Then it says to the callee: 'You will get dtmf keys 321.'. Finally it sends 3 2 1 DTMF keys to the callee.",
        ExampleCode = detailedExample)]
    public class OzApi_Command_SendDtmf : OzApi_Command_Abstract
    {
        /// <summary>
        /// Milliseconds slept after each key. For example, "01234#" has six keys, which gives about
        /// 1.2 seconds of pauses in total.
        /// </summary>
        private const int DtmfPause = 200;
        private const string simpleExample =
"<?xml version=\"1.0\"?>\r\n<Response>\r\n    <SendDTMF Party=\"caller\" Keys=\"01234#\"></SendDTMF>\r\n</Response>";
        private const string detailedExample =
"<?xml version=\"1.0\"?>\r\n<Response>\r\n    <Speak Party=\"caller\">You will get dtmf keys 123.</Speak>\r\n    <SendDTMF Party=\"caller\" Keys=\"123\"></SendDTMF>\r\n    <Speak Party=\"callee\">You will get dtmf keys 321.</Speak>\r\n    <SendDTMF Party=\"callee\" Keys=\"321\"></SendDTMF>\r\n</Response>";
        private const string usedInNotify = "SendDTMF command is used in OzML responses to this notification: CallChanged, RecordCompleted.";

        [OzA_Api_Param("CallId", "ID of the call to send the DTMF keys to. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.",
            "345fad34", false, false)]
        public string CallId { get; set; }
        [OzA_Api_Param("Party", "The party of the call who will receive the DTMF keys. It's value can be 'caller', 'callee' or 'all'.",
            "caller", true, false)]
        public string Party { get; set; }
        [OzA_Api_Param("Keys", "Specifies the DTMF key or keys to send.",
            "01234", true, false)]
        public string Keys { get; set; }

        public override string Name => "SendDTMF";
        public override string Description => "Sends a DTMF key or keys to a call in progress.";
        public override bool RequestSupported => true;
        public override bool ResponseSupported => true;
        public override bool NeedCall => false;
        public override List<OzApi_ResponseCodes> Responses => [OzApi_ResponseCodes.CallNotFound];
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            SessionParty party;
            // Any code other than Success from party parsing or session lookup is returned to the
            // caller unchanged.
            var errorResult = ThirdPartyCallControlHelper.ParsePartyParam(this.Party, Name, true, out party);
            if(errorResult.Code != (int)OzApi_ResponseCodes.Success) {
                return errorResult;
            }

            ISession session;
            errorResult = ThirdPartyCallControlHelper.FindSession(context, this.CallId, Name, out session);
            if(errorResult.Code != (int)OzApi_ResponseCodes.Success) {
                return errorResult;
            }

            // Holds the numeric DTMF values so the background task works from already-validated
            // input.
            var dtmfVals = new List<int>();
            foreach (char key in this.Keys.ToCharArray())
            {
                try
                {
                    // Each character is converted on its own, so multi-character key names cannot
                    // be given. Any exception from the converter becomes MissingOrInvalidParamter.
                    var dtmfVal = DtmfNamedEventConverter.FromString(key.ToString(CultureInfo.InvariantCulture));
                    dtmfVals.Add((int)dtmfVal);
                }
                catch (Exception) {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter, "Invalid DTMF keys");
                }
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context + " - Sending DTMF: " + Keys);
            // Runs on a thread-pool thread: the Success below is returned before any key is sent,
            // and OnCompleted is raised from this task.
            Task.Run(() =>
            {
                foreach (var dtmfVal in dtmfVals) {
                    // With All, each key goes to the caller and then the callee before the one
                    // shared pause.
                    if (party == SessionParty.Caller || party == SessionParty.All)
                    {
                        session.SendDTMF(dtmfVal, CallParty.CALLER);
                    }
                    if (party == SessionParty.Callee || party == SessionParty.All)
                    {
                        session.SendDTMF(dtmfVal, CallParty.CALLEE);
                    }
                    Thread.Sleep(DtmfPause);
                }
                OnCompleted(false);
            });

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=SendDTMF&CallId=SdwQD&Party=caller&Keys=01234&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

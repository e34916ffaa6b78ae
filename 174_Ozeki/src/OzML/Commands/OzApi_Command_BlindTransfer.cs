/*
 * Carries out a blind transfer in one of two modes, chosen when the command starts. If it runs
 * inside a PBX context that has a call (extension control), it asks that call to transfer to
 * Target and reports OK at once. It then finishes later from the call's TransferStateChanged
 * event, or from the call manager's SessionClosed event when FinishedUrl is set. Otherwise
 * (third-party call control) it parses TransferorParty, finds the session by CallId, transfers the
 * chosen party and completes immediately. The three private fields carry state between these
 * handlers: _session is set on a connected transfer and read when sessions close.
 */
using Ozeki.Media;
using Ozeki.OzML.Notifications;
using Ozeki.PBX;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.OzML.Commands
{
    // The attributes carry the command's public name, its result type, its descriptive text and
    // the example OzML shown for it.
    [OzA_NiceTypeName("BlindTransfer")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The BlindTransfer command blind transfers the other party of " +
                     "the API extension call to a target number. It can be also used " +
                     "to connect two phones together.",
                     Description100 = "If the connection is established, the phone which connected " +
                                      "the phones together will leave the conversation.",
                     Description1000 = "It is commonly used when the IVR can't answer the customer query, " +
                                       "so the customer is transfered to the helpdesk staff. It also has a " +
                                       "great usage when making a callback request. At a callback request " + 
                                       "the customer sends his phone number to the company. The phone rings on the company's side, " +
                                       "a member of the support staff picks it up and he/she gets blind transfered " +
                                       "to the customer. It is also used when a line disconnects " +
                                       "between a client and a member of the support staff. Then a <a href=\"http://docs.example/voip-notifications-http-api.html#CallChanged\" target=\"_blank\">CallChanged notification</a> is sent " +
                                       "and the client is blind transfered to another suppert staff member.<br>" +
                                       "<b>Note</b>: CallId, TransferorParty, FinishedUrl are only considered in case of " +
                                       "third party call control. TransferorParty is mandatory in case of " +
                                       "third party call control.")]
    [OzA_Example(Title = "Simple example of extension control",
                 Description = "The caller will be blind transferred to extension number 1001.",
                 ExampleCode = simpleExampleEC)]
    [OzA_Example(Title = "Detailed example of extension control",
                 Description = "1st this sentence is read by the speach engine: " +
                               "\'You will be blind transfered to 1001 in 5 seconds.\'. " +
                               "Then it waits for 5 seconds, then the blind transfer is initiated. " +
                               "If the blind transfer was unsuccessfull this is read by the speach engine: " +
                               "\'Sorry, but blind transfer failed to extension 1001.\'.",
                 ExampleCode = detailedExampleEC)]
    [OzA_Example(Title = "Simple example of third party call control",
                 Description = "The callee is transferred to 1001.",
                 ExampleCode = simpleExampleTPCC)]
    [OzA_Example(Title = "Detailed example of third party call control",
                 Description = "At first it plays hello.wav from ContentStorage/Static directory in Ozeki 10 install directory to all participants of the phone call.<br>" + 
                               "Then says to all participants: \'The callee will be transfered to number 1001.\'. Then it transfers the callee to 1001." +
                               "<!--<p style=\"margin-top: 1em;\">You can see an example solution for processing the <i>FinishedUrl</i> parameter below. " +
                               "When the BlindTransfer is completed, this php file will be called. The application will log the details of the calls " +
                               "into a simple file, and send back an OzML response.</p>" +
                               finishedUrlPhp + "-->",
                 ExampleCode = detailedExampleTPCC)]
    class OzApi_Command_BlindTransfer : OzApi_Command_Abstract
    {
        // Source of the session container, the active session list and the SessionClosed event
        // used to report the end of the transferred call.
        private ICallManager _callManager;
        // Set by ParsePartyParam from TransferorParty on the third-party path; it selects which
        // side of the session makes the transfer.
        private SessionParty _party;
        // The session found for the transferred call once the transfer connects;
        // callManagerOnSessionClosed uses its master session ID to recognise when that call has
        // fully ended.
        private ISession _session;

        // Extension-control example: the command runs inside a call, and the target is given as
        // element text.
        const string simpleExampleEC =
@"<Response>
    <BlindTransfer>1001</BlindTransfer>
</Response>";
        const string detailedExampleEC =
@"<Response>
    <Speak>You will be blind transfered to 1001 in 5 seconds.</Speak>
    <Delay>5</Delay>
    <BlindTransfer>1001</BlindTransfer>
    <Speak>Sorry, but blind transfer failed to extension 1001.</Speak>
</Response>";

        // Third-party example: TransferorParty and Target are given as attributes of the element.
        const string simpleExampleTPCC =
@"<Response>
    <BlindTransfer TransferorParty='callee' Target='1001'></BlindTransfer>
</Response>";
        const string detailedExampleTPCC =
@"<Response>
    <Play Party='all'>hello.wav</Play>
    <Speak Party='all'>The callee will be transfered to number 1001.</Speak>
    <BlindTransfer TransferorParty='callee' Target='1001' FinishedUrl=""http://domain.com/proc.php""></BlindTransfer>
</Response>";
        // The PHP sample is HTML-escaped and placed in the fourth example's description inside an
        // HTML comment, so it is kept in the text but not rendered.
        const string finishedUrlPhp =
@"
<div style=""background-color: #80808040;"">
<pre class=""syntax brush-php"">&lt;?php
    $receiveTime = date(""c"");
    $outString = ""BlindTransfer Completed: ID = "" .$_REQUEST['Id'].
                 "",Caller="" .$_REQUEST['Caller'].
                 "",Callee="" .$_REQUEST['Callee'].
                 "",Duration="" .$_REQUEST['Duration'].
                 "",Date=$receiveTime\r\n"";
                
    file_put_contents('BlindTransferLog.txt', $outString , FILE_APPEND);
    
    print ""&lt;Response&gt;"";
        print ""&lt;Speak&gt;Thank you for your call!&lt;/Speak&gt;"";
    print ""&lt;/Response&gt;"";
?&gt;
</pre></div>";

        const string Note = "<b>Note</b>: CallId, TransferorParty, FinishedUrl are only considered in case of " +
                                       "third party call control. TransferorParty is mandatory in case of " +
                                       "third party call control.";

        /// <summary>
        /// ID of the call to transfer from. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.
        /// </summary>
        [OzA_Api_Param("CallId",
                       "ID of the call to transfer from. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.",
                       "345fad34", false, false)]
        public string CallId { get; set; }

        /// <summary>
        /// The party of the call who will transfer the other side. It can be caller or callee.
        /// </summary>
        [OzA_Api_Param("TransferorParty",
                       "The party of the call who will make the transfer. It can be caller or callee.",
                       "caller", false, false)]
        public string TransferorParty { get; set; }

        /// <summary>
        /// A telephone number, where the 1st party of the call will be connected to.
        /// </summary>       
        [OzA_Api_Param("Target",
                       "Target party of the blind transfer process.",
                       "100", true, true)]
        public string Target { get; set; }

        /// <summary>
        /// The PBX will issue an HTTP request to this specified url when the transferred call ends.
        /// </summary>
        [OzA_Api_Param("FinishedUrl",
                       "The PBX will issue an HTTP request to this specified url when the transferred call ends.",
                       "http://yourapp.com/callfinished.php", false, false)]
        public string FinishedUrl { get; set; }
        // Detaches the handler that transferStateChanged attaches when the transfer connects with
        // a FinishedUrl, so the call manager no longer calls into a finished command.
        protected override void OnCleanUp()
        {
            if (string.IsNullOrEmpty(CallId))
            {
                _callManager.SessionClosed -= callManagerOnSessionClosed;
            }
        }

        // No property has been assigned while the constructor runs, so CallId is still null here
        // and _callManager is always taken from OzPbxCallManager.Instance.
        public OzApi_Command_BlindTransfer() {
            if (string.IsNullOrEmpty(CallId))
            {
                _callManager = OzPbxCallManager.Instance;
            }
        }
        

        public override string Name
        {
            get { return "BlindTransfer"; }
        }

        public override string Description
        {
            get
            {
                return "Blind transfers the other party of " +
                       "the API extension call to a target number. It also capable of " +
                       "attending transfers a call to another call by ID.";
            }
        }

        public override bool RequestSupported
        {
            get { return true; }
        }

        public override bool ResponseSupported
        {
            get { return true; }
        }

        // False because the third-party path works from CallId and the session list rather than
        // from a call in the context.
        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// Command supported response codes.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                // Only the failure code is listed; success is reported with the standard OK code.
                return new List<OzApi_ResponseCodes>()
                           {
                               OzApi_ResponseCodes.BlindTransferFailed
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

        /// <summary>
        /// Blind transfers the specified call to another number.
        /// </summary>
        /// <param name="contextInput"></param>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // The as cast yields null for any context that is not a PBX context, and that case
            // goes to third-party handling just like a PBX context without a call.
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;

            if (context != null && context.Call != null)
            {
                return onStartedIfApiExtension(context);
            }
            else
            {
                return onStartedIfThirdPartyCall(contextInput);
            }
        }

        // Returns OK as soon as the transfer has been requested, not when it succeeds; the outcome
        // arrives later through TransferStateChanged, and only then is OnCompleted called.
        private OzApi_CommandResultStandard onStartedIfApiExtension(OzApi_ContextPbx context)
        {
            //Register a handler so that it is noticed when the call is transferred.                      
            context.Call.TransferStateChanged += (object sender, VoIPEventArgs<TransferState> e) =>
                {
                    // The lambda captures context, so the handler can log and look up the owning
                    // extension without storing the context in a field.
                    transferStateChanged(sender, e, context);
                };

            OzLogger.Log(context.User.LogSource, LogLevel.Debug, context.ToString() + " - Blind transfer to: " + Target);

            // The handler is attached before this call, so a state change raised while the
            // transfer starts is still seen.
            context.Call.BlindTransfer(Target);

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
        }
        private void transferStateChanged(object sender, 
                                          VoIPEventArgs<TransferState> e,
                                          OzApi_ContextPbx context)
        {
            // Connected means the transfer succeeded. With no FinishedUrl, nothing more has to be
            // reported, so the command ends at once. With a FinishedUrl, it waits for the
            // transferred session to close.
            if (e.Item == TransferState.Connected) // Sikeres átirányítás esetén
            {
                OzLogger.Log(context.User.LogSource, LogLevel.Debug, context.ToString() + " - Blind transfer completed");
                if (string.IsNullOrEmpty(FinishedUrl))
                {
                    OnCompleted(false);
                }
                else
                {
                    // Looks among the owning extension's sessions for the one whose caller or
                    // callee leg has this call's ID; that session outlives the transfer and its
                    // closing marks the end of the transferred call.
                    var sessions = _callManager.SessionContainer.GetSessionsByExtension(context.Call.Owner.ExtensionID);
                    _session = sessions.FirstOrDefault(s => s.CallerInfo.CallID == context.Call.CallID ||
                                                            s.CalleeInfo.CallID == context.Call.CallID);

                    // If no matching session is found, there is nothing to wait for, so the
                    // command completes without sending a finished notification.
                    if (_session != null)
                    {
                        _callManager.SessionClosed += callManagerOnSessionClosed;
                    }
                    else
                    {
                        OnCompleted(false);
                    }
                }
            }
            else
                if (e.Item.IsTransferFailed()) //Sikertelen átirányítás esetén
                {
                    OzLogger.Log(context.User.LogSource, LogLevel.Debug, context.ToString() + " - Blind transfer failed");

                    if (!string.IsNullOrEmpty(FinishedUrl))
                    {
                        SendNotification(
                            new CallFinishedNotification(context.Call.CallID,
                                                        context.Call.DialInfo.CallerID,
                                                        Target),
                            FinishedUrl);
                    }

                    OzLogger.Log(context.User.LogSource, LogLevel.Debug, context.ToString() + " - Hanging up call");
                    context.Call.HangUp();
                    OnCompleted(false);
                }
        }

        // SessionClosed is raised for every session the manager closes, not just this one. The
        // early return keeps the command waiting while any active session still shares the master
        // session ID. For example, a closing leg of the same call leaves another active and is
        // ignored.
        private void callManagerOnSessionClosed(object sender, VoIPEventArgs<ISession> voIPEventArgs)
        {
            //Check whether the closed session is a transferred one or was is caused by a eearlier event
            if (_callManager.ActiveSessions.Any(s => s.MasterSessionID == _session.MasterSessionID))
            {
                return;
            }

            try
            {
                // Talk duration is formatted with hours only when there are any. For example, 1h
                // 2m 5s gives "01:02:05", and 3m 7s gives "03:07".
                SendNotification(
                    new CallFinishedNotification(_session.MasterSessionID,
                                                         _session.CallerInfo.DialInfo.CallerID,
                                                         _session.CalleeInfo.DialInfo.Dialed,
                                                         _session.TalkDuration.ToString(_session.TalkDuration.Hours > 0 ? @"hh\:mm\:ss" : @"mm\:ss"))
                                                         , FinishedUrl);
            }
            catch (Exception)
            {   
            }

            OnCompleted(false);
        }

        // Validates TransferorParty first, then locates the session; the first non-OK result is
        // returned unchanged to the requester. FinishedUrl is not read on this path, and the
        // command completes as soon as the transfer is issued.
        private OzApi_CommandResultStandard onStartedIfThirdPartyCall(OzApi_Context context)
        {
            // Parsing - checking parameters are present, their value is valid, etc.

            OzApi_CommandResultStandard errorResult = ThirdPartyCallControlHelper.ParsePartyParam(TransferorParty,
                                                                                                  Name,
                                                                                                  false, out _party);
            
            if (errorResult.Code != (int)OzApi_ResponseCodes.OK)
            {
                return errorResult;
            }

            ISession session;
            errorResult = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out session);

            // Interaction with PBX

            if (errorResult.Code != (int)OzApi_ResponseCodes.OK)
            {
                return errorResult;
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Debug, context.ToString() + " - 3rd party call blind transfer to: " + Target);
            // Maps the parsed party onto the call party: Caller stays Caller, and any other parsed
            // value transfers from the Callee side.
            session.BlindTransfer(_party == SessionParty.Caller ? CallParty.Caller : CallParty.Callee, Target);

            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
        }

        public override string GetExampleRequestHeader()
        {
            // Sample HTTP API request that passes the command name and its parameters in the query
            // string, together with the API user's credentials.
            return "https://127.0.0.1:9508/api?command=BlindTransfer&CallId=Nt3uh&TransferorParty=caller&Target=104&Username=HTTP_User_1&Password=qwe123";
        }
    }
}

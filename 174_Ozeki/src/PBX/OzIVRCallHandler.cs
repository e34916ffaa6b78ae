/*
 * Runs the configured OzML script against one incoming PBX call and follows that call until it
 * ends. Start only subscribes to call state changes. The script is launched when the incoming leg
 * starts ringing, after its $-parameters are filled from an IncomingCallNotification. The engine
 * finishing and the call ending both lead into one cleanup path that ends the call, cancels the
 * engine and raises Completed. Notifications sent by the script become HTTP GET requests, and a
 * successful response is handed back as OzML.
 */
using Ozeki;
using Ozeki.OzML;
using Ozeki.OzML.Notifications;
using Ozeki.VoIP;
using System;
using Ozeki.Common;

namespace Ozeki.PBX
{
    public class OzIVRCallHandler
	{
        public string Tag;

        public DateTime DateCreated;

        public DateTime DateAnswered;

        public DateTime DateRingStarted;

        public DateTime DateCompleted;

		private readonly string _incomingOzml;

        private readonly OzLogSource _logger;

        public EventHandler<EventArgs> Completed;

        public EventHandler<CallStateChangedArgs> CallStateChanged;

        private OzMLEngine engine;

        private IPBXCall _call;

        private ICallManager _callManager;

        private OzApi_ContextPbx _context;
        public IPBXCall Call
        {
            get
            {
                return _call;
            }
        }

        /// <summary>
        /// Builds the context and engine but does not listen to the call yet. Engine errors are
        /// only logged and do not end the call.
        /// </summary>
        public OzIVRCallHandler(OzC c, IPBXCall call, string incomingOzml, OzLogSource logger)
		{
            DateCreated = OzDateTime.Now;

            _call = call;
			_incomingOzml = incomingOzml;

            _logger = logger;

            _context = new OzApi_ContextPbx(call, null);
            _context.User = c;

            OzLogger.Log(c.LogSource, LogLevel.Information, _context + " - Incoming call " + call);

            engine = new OzMLEngine(_context);
			engine.OnCompleted += (s, e) => { OnCompleted(); };
			engine.OnErrorOccured += (s, e) => { OzLogger.Log(_logger, LogLevel.Warning, string.Format("OzML execution error: {0}, {1}", e.CommandResult.Code, e.CommandResult.Message)); };
            engine.OnNotificationSent += engine_OnNotificationSent;
		    _callManager = OzPbxCallManager.Instance;
		}

        /// <summary>
        /// The handler only subscribes here. Calling Start twice would attach the handler twice,
        /// and the script would then run twice when the call rings.
        /// </summary>
        public void Start()
        {
            _call.CallStateChanged += CallOnCallStateChanged;
        }

		private void CallOnCallStateChanged(object sender, CallStateChangedArgs e)
		{
			var c = (IPBXCall)sender;

		    if (e.State == CallState.Answered)
		        DateAnswered = OzDateTime.Now;

            if (e.State == CallState.Ringing)
                DateRingStarted = OzDateTime.Now;

            if (e.State == CallState.Completed)
                DateCompleted = OzDateTime.Now;

            if (CallStateChanged != null)
				CallStateChanged(this, e);

			if (e.State.IsCallEnded())
			{
				OzLogger.Log(_context.User.LogSource, LogLevel.Information, _context + " - Exiting call");
				OnCompleted();
			}
			else if (e.State.IsRinging())
			{
				// We have to start the OzML script only at the incoming channel.
				if (!c.IsIncoming)
					return;

                if (string.IsNullOrEmpty(_incomingOzml))
                    return;


                // callId stays empty when the session has no other leg. Otherwise it holds the
                // other party's extension ID, which the notification uses as the caller.
                var callId = string.Empty;
                var other = _callManager.SessionContainer.GetOtherCall(c);
                if (other != null)
                    callId = other.Owner.ExtensionID;

                OzLogger.Log(_context.User.LogSource, LogLevel.Information, _context + " - Executing OzML script. " + callId + " -> " + c.Owner.ExtensionID);

                var data = new IncomingCallNotification(c.CallID, callId, c.Owner.ExtensionID);
                var ozmlParsed = ReplaceParams(_incomingOzml, data);

				engine.RunBatch(ozmlParsed);
			}
		}

		/// <summary>
		/// Unsubscribes before rejecting or hanging up, so the state change caused by that action
		/// does not re-enter the handler and run this cleanup again. A call that is still ringing
		/// is rejected, an active call is hung up, and a call that has already ended is left alone.
		/// </summary>
		private void OnCompleted()
		{
			DateCompleted = DateTime.Now;

			_call.CallStateChanged -= CallOnCallStateChanged;

			if (_call.CallState.IsRinging())
				_call.Reject();
			else if (!_call.CallState.IsCallEnded())
				_call.HangUp();

			engine.Cancel();

		    if (Completed != null)
		        Completed(this, EventArgs.Empty);
		}

        /// <summary>
        /// Replaces each $Name token with the value of the notification property Name when that
        /// property carries OzA_Api_Param. For example, a marked property Foo holding 7 turns
        /// "$Foo" into "7". Unmarked properties and unknown tokens stay as they are.
        /// </summary>
        private string ReplaceParams(string ozml, IncomingCallNotification notification)
        {
            var result = ozml;

            var properties = notification.GetType().GetProperties();
            foreach (var property in properties)
            {
                foreach (var attribute in property.GetCustomAttributes(true))
                {
                    if (attribute is OzA_Api_Param)
                    {
                        var parameter = property.Name;
                        var val = property.GetValue(notification, null);
                        result = result.Replace("$" + parameter, val.ToString());
                    }
                }

            }

            return result;
        }

        public OzApi_ContextPbx GetConext()
        {
            return _context;
        }

        private void engine_OnNotificationSent(object sender, NotificationEventArgs e)
        {
            if (string.IsNullOrEmpty(e.To))
            {
                OzLogger.Log(_logger, LogLevel.Warning, "OzML notification sending is not allowed. Parameter 'To' is not specified.");
                return;
            }

            var url = e.To;

            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                OzLogger.Log(_logger, LogLevel.Warning, "OzML notification sending is not allowed. To: " + e.To);
                return;
            }

            httpRequest(e);
        }

        /// <summary>
        /// Appends the notification fields to the target as a query string and sends a GET request
        /// with a 10 second timeout. Transport failures and non-success status codes are logged and
        /// leave ResponseOzML unchanged; only a successful body is stored there.
        /// </summary>
        private void httpRequest(NotificationEventArgs e)
        {
            var method = HTTPRequestMethod.GET;
            var postParams = e.Notification.ToNameValueCollection();

            var param = new OzHttpDownloadParams();
            param.Url = CyneTraStrings.AppendUrlParam(e.To) + CyneTraStrings.NameValueCollectionToQueryString(postParams);
            param.RequestMethod = method;
            param.TimeoutInSec = 10;

            if (!OzHttpClient.HttpDownloadUsingHttpClient(param))
            {
                OzLogger.Log(_logger, LogLevel.Error, "Error occurred while processing OzML notification. HTTP request failed. " + param.Error + " " + e.To);
                return;
            }

            if (!param.IsSuccessResponseStatusCode)
            {
                OzLogger.Log(_logger, LogLevel.Error, "Error occurred while processing OzML notification. HTTP request succeeded but the status code indicates an error. " + param.Error + "\n" + param.LogRequest + "\n" + param.LogResponse);
                return;
            }

            e.ResponseOzML = param.ResponseString;
        }
    }
}

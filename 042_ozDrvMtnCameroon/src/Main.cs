/*
 * Runs one SMS connection against a SOAP messaging service. OnInit creates the logger, two
 * listening hosts and two polling timers; OnConfigure reads the settings, gives the hosts their
 * URLs and arms the timers; OnConnect starts the hosts and subscribes for incoming-message
 * notifications, and OnDisconnect undoes both. Outgoing messages go through OnSubmit, while
 * incoming messages and delivery reports arrive through the hosts or, when their timers are on,
 * through GetReceivedSms and GetSmsDeliveryStatus. Every request is signed with an MD5 of spId,
 * password and a fresh timestamp. OnInit must have run with a non-null SmsServer before the other
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyneTra;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Collections;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.IO;
using ozConnectionAPI;
using System.Security.Cryptography;
using CyneTra;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// The request objects and both notification objects receive this instance, which is how
	/// Utilities and the proxies reach Logger and SmsServer.
	/// </summary>
	public class Main : OzConnectionEventsImpl
    {
        #region partial

        /// <summary>
        /// Created in OnInit only when SmsServer is set; every catch block and Utilities report
        /// through it, so it must exist before any request is sent.
        /// </summary>
        public OzMtnError Logger { get; private set; }

        private String _spId;
		private String _spPassword;
		private String _serviceId;
		private String _smsNotificationUrl;
		private String _incomingMessageUrl;
		private String _smsServiceActivationNumber;
		private String _criteria;
		private String _correlator;
        /// <summary>
        /// True once startSmsNotification succeeded or reported a duplicate, so OnConnect does not
        /// subscribe twice and OnDisconnect knows to unsubscribe.
        /// </summary>
        private bool _smsNotificationSendSuccess;
		/// <summary>
		/// When on, StartSmsNotification replaces the configured _correlator with a freshly
		/// generated eight-digit one on every subscribe.
		/// </summary>
		private bool _autoGenerateCorrelator;

		// Receiving SMS in Get mode
		private String _getReceivedSmsUrl;
		private String _registrationIdentifier;
		/// <summary>
		/// Seconds between getReceivedSms polls, kept as text until SetTimers parses it; 0 or
		/// unparsable text leaves polling off.
		/// </summary>
		private String _getReceivedSmsInterval;
		private System.Timers.Timer _getReceivedSmsTimer;

		// Sending SMS in configurable mode
		private String _sendSmsUrl;
		/// <summary>
		/// Only Get mode queues sent messages in _requestIdentifiers for status polling; in Notify
		/// mode nothing is queued.
		/// </summary>
		private SendSmsMode _sendSmsMode;

		// Checking SMS delivery status in Get mode
		private String _getSmsDeliveryStatusInterval;
		private String _senderName;
		private String _bundleId;
		private String _oa;
		private String _fa;
		private String _linkId;
		private String _presentId;
		private String _oathToken;
		private System.Timers.Timer _getSmsDeliveryStatusTimer;
		/// <summary>
		/// When on, OnSubmit uses the submitting user's name as senderName instead of the
		/// configured _senderName.
		/// </summary>
		private bool _useUserSenderName;

		// Delivery report
		private String _deliveryReceiptUrl;
		/// <summary>
		/// Sent as the receipt endpoint in every sendSms request, while _deliveryReceiptUrl above
		/// is the address the receipt host listens on.
		/// </summary>
		private String _deliveryStatusUrl;

		private OzDrvMtn_ConfigForm _configForm;
		private SmsNotification_NotifySmsReceptionImpl _notifySmsReceptionObj;
		private SmsNotification_NofitySmsDeliveryReceiptImpl _deliveryReceiptObj;
		/// <summary>
		/// Hosts the incoming-message callback interface at _incomingMessageUrl.
		/// </summary>
		private OzWebServiceHost _smsNotificationService;
		/// <summary>
		/// Despite its name, this host serves the delivery-receipt interface at
		/// _deliveryReceiptUrl; it sends nothing.
		/// </summary>
		private OzWebServiceHost _sendSmsService;

		/// <summary>
		/// Guards _requestIdentifiers, which OnSubmit adds to and the status timer's handler reads
		/// and clears; System.Timers.Timer raises Elapsed on a thread-pool thread.
		/// </summary>
		private object _lockObj = new object();
		private List<OzConnectionSMS> _requestIdentifiers = new List<OzConnectionSMS>();

		/// <summary>
		/// Chosen from the RequestMethod setting in OnConfigure.
		/// </summary>
		private enum SendSmsMode
		{
			Notify = 0,
			Get = 1
		}

        private void GetReceivedSmsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetReceivedSms();
        }

		/// <summary>
		/// Polls the receive service once for _registrationIdentifier and hands each returned
		/// message to SmsServer.MessageReceived. Any exception, including a SOAP fault raised by
		/// ParseWebResponse, is logged and the messages not yet handed on in that poll are not
		/// processed.
		/// </summary>
		private void GetReceivedSms()
		{
            // The hash and the header need the same timestamp; reading _timeStamp twice could
            // cross a second boundary and make them differ.
            string timeStamp = _timeStamp;
            string password = CalculateMd5Hash(_spId + _spPassword + timeStamp);

            getReceivedSmsRequest request = new getReceivedSmsRequest
            {
                Header = new RequestSOAPHeader() { spId = _spId, spPassword = password, serviceId = _serviceId, timeStamp = timeStamp },
                Body = new getReceivedSms() { registrationIdentifier = _registrationIdentifier },
                Url = _getReceivedSmsUrl,
                MainInstance = this
            };

            try
            {
                getReceivedSmsResponse response = OzGetReceivedSmsImpl.SendGetReceivedSms(request);

                foreach (SmsMessage sms in response.SmsMessages)
                {
                    OzConnectionSMS ozSms = new OzConnectionSMS();
                    // SmsMessage carries no id, so each incoming message gets a new GUID as its
                    // gateway id.
                    ozSms.MessageId = Guid.NewGuid().ToString();
                    ozSms.Receiver = "";
                    // Drops the first four characters, the length of a "tel:" prefix like the one
                    // OnSubmit adds; a shorter or null senderAddress throws and ends the poll
                    // through the catch.
                    ozSms.Sender = sms.senderAddress.Substring(4);
                    ozSms.MessageData = sms.message;
                    ozSms.ReceivedTime = sms.dateTime;

                    this.SmsServer.MessageReceived(ozSms);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS, "MSG", ex.Message);
            }
		}

		private void GetSmsDeliveryStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			GetSmsDeliveryStatus();
		}

        /// <summary>
        /// Sends one SMS synchronously, returning 0 on success and 1 on failure. The message first
        /// gets a generated eight-digit correlator as MessageId and CallbackId, which also goes
        /// into the receipt request; on success MessageId is replaced by the service's result
        /// string, the value Get-mode polling later asks about, while CallbackId keeps the
        /// correlator.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage)
        {
			string timeStamp = _timeStamp;
            string password = CalculateMd5Hash(_spId + _spPassword + timeStamp);
			string senderName = _useUserSenderName ? sms.Username : _senderName;

			sms.MessageId = GenerateCorrelator();
			sms.CallbackId = sms.MessageId;

			// Optional header values left empty in the settings become null, and XmlSerializer
			// omits null fields, so only configured extras are sent; the receiver is addressed as
			// "tel:" plus the number.
			sendSmsRequest request = new sendSmsRequest
			{
				Header = new RequestSOAPHeader() {
					spId = _spId, spPassword = password, serviceId = _serviceId, 
					timeStamp = timeStamp,
					bundleID = string.IsNullOrEmpty(_bundleId) ? null : _bundleId, 
					OA = string.IsNullOrEmpty(_oa) ? null : _oa,
					FA = string.IsNullOrEmpty(_fa) ? null : _fa, 
					linkid = string.IsNullOrEmpty(_linkId) ? null : _linkId,
					presentid = string.IsNullOrEmpty(_presentId) ? null : _presentId, 
					oauth_token = string.IsNullOrEmpty(_oathToken) ? null : _oathToken },
				Body = new sendSms() { 
					addresses = new string[] { "tel:" + sms.Receiver }, 
					senderName = senderName, 
					message = sms.MessageData,
					receiptRequest = new SimpleReferenceSendSms() {
						endpoint = _deliveryStatusUrl,
						correlator = sms.MessageId,
						interfaceName = @"SmsNotification"
					}
				},
				Url = _sendSmsUrl,
				MainInstance = this
			};

			try
			{
				sendSmsResponse response = OzSendSmsImpl.SendSms(request);

				// A null response is a failure with an explicit error code and message handed back
				// to the gateway.
				if(response == null)
				{
					errorMessage = Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORWHILESENDING, "MSG", "Empty response received from server.");
					errorCode = OzMtnError.OZDRVMTN_ERROR_ERRORWHILESENDING;
					return 1;
				}

				// A non-empty result is the only success signal; an empty one falls through to the
				// generic failure below.
				if(!string.IsNullOrEmpty(response.result))
				{
					sms.MessageId = response.result;
					// The lock is needed because the status timer's thread may be iterating the
					// same list.
					if(_sendSmsMode == SendSmsMode.Get)
					{
						lock (_lockObj)
						{
							_requestIdentifiers.Add(sms);
						}
					}
					return 0;
				}
				errorMessage =Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORWHILESENDING, "MSG", "Unknown error has occured.");
				errorCode = OzMtnError.OZDRVMTN_ERROR_ERRORWHILESENDING;
				return 1;
			}
			catch(Exception ex)
			{
				// Exceptions are logged under a different code from the empty-response and
				// empty-result failures above.
				Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORDURINGSENDSMS, "MSG", ex.Message);
				return 1;
			}
        }

		/// <summary>
		/// Asks the send service for the status of each queued message, forwards every returned
		/// DeliveryInformation as a delivery report, then clears the whole queue, so each message
		/// is polled once whatever its status or whether its query failed.
		/// </summary>
		private void GetSmsDeliveryStatus()
		{
			// Skips hashing and the lock when nothing is queued.
			if(_requestIdentifiers.Count == 0)
			{
				return;
			}
			// One timestamp and hash serve every request in this pass.
			string timeStamp = _timeStamp;
			string password = CalculateMd5Hash(_spId + _spPassword + timeStamp);

			// The lock is held for the whole pass, network calls included, so a Get-mode OnSubmit
			// waits until the pass ends.
			lock (_lockObj)
			{
				foreach (OzConnectionSMS message in _requestIdentifiers)
				{
					// requestIdentifier is the result string OnSubmit stored in MessageId; the
					// query goes to the send-SMS URL.
					getSmsDeliveryStatusRequest request = new getSmsDeliveryStatusRequest
					{
						Header = new RequestSOAPHeader() {
							spId = _spId, spPassword = password, serviceId = _serviceId, timeStamp = timeStamp
						},
						Body = new getSmsDeliveryStatus() { requestIdentifier = message.MessageId },
						Url = _sendSmsUrl,
						MainInstance = this
					};

					try
					{
						DeliveryInformation[] deliveryInfos = OzSendSmsImpl.SendGetSmsDeliveryStatus(request);

						foreach (DeliveryInformation info in deliveryInfos)
						{
							// The messageId passed here becomes the report's ReferenceMessageId.
							Utilities.ProcessDeliveryInformation(this, info, message.MessageId);
						}
					}
					catch (Exception ex)
					{
						Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS, "MSG", ex.Message);
					}
				}

				// Clearing inside the same lock means messages added after this point wait for the
				// next pass.
				_requestIdentifiers.Clear();
			}
		}

        #endregion

        #region overrides
        /// <summary>
        /// Fourteen digits with no separators: year, month, day, 24-hour hour, minute, second;
        /// every read formats a fresh value.
        /// </summary>
        private string _timeStamp { get => OzDateTimeLazy.Now.ToString("yyyyMMddHHmmss"); }
		/// <summary>
		/// Fills the gateway description, then, only when an SmsServer is attached, creates the
		/// logger, both hosts and two disabled timers; OnConfigure, OnConnect and OnDisconnect use
		/// these without null checks.
		/// </summary>
		public override void OnInit()
        {
            this.Description.ServiceProviderConnectionName = "Cameroon, MTN ParlayX Connection";
            this.Description.ServiceProviderConnectionDescription = "Connection to Webservice MTN (Cameroon service provider) with the Ozeki NG SMS Gateway software. " +
                        "Webservice MTN provides SMS based technology via XML / SOAP protocol. This connection allows you to accept incoming messages, " +
                        "receive SMS messages either in Get or Notify mode, also supports delivery report processing.";
            this.Description.Page = "IP SMS connections, service provider specific (SMS)";
            this.Description.LicenceName = "MTN";
            this.Description.Order = 90;

            if (this.SmsServer != null)
            {
				Logger = new OzMtnError(SmsServer.Logwriter);
				_notifySmsReceptionObj = new SmsNotification_NotifySmsReceptionImpl(this);
				_deliveryReceiptObj = new SmsNotification_NofitySmsDeliveryReceiptImpl(this);
				_smsNotificationService = new OzWebServiceHost(typeof(ISmsNotification_NofitySmsReception), _notifySmsReceptionObj, this);
				_sendSmsService = new OzWebServiceHost(typeof(ISmsNotification_NofitySmsDeliveryReceipt), _deliveryReceiptObj, this);
				
				// AutoReset keeps the timer firing every interval once SetTimer starts it with a
				// non-zero interval.
				_getReceivedSmsTimer = new System.Timers.Timer() { AutoReset = true, Enabled = false };
                _getReceivedSmsTimer.Elapsed += new ElapsedEventHandler(GetReceivedSmsTimer_Elapsed);

				_getSmsDeliveryStatusTimer = new System.Timers.Timer() { AutoReset = true, Enabled = false };
				_getSmsDeliveryStatusTimer.Elapsed += new ElapsedEventHandler(GetSmsDeliveryStatusTimer_Elapsed);
			}
		}

        public override Form OnGetConfigformControl()
        {
			// Creates the form on the first call and returns that same instance afterwards.
			return _configForm ?? (_configForm = new OzDrvMtn_ConfigForm());
		}

        public override string OnGetConfigFormControlName()
        {
			return "OzDrvMtnCameroon.OzDrvMtn_ConfigForm";
		}

        /// <summary>
        /// Starts both hosts, then subscribes unless an earlier subscription is still marked
        /// successful; a failed subscribe leaves the flag false so the next OnConnect retries. The
        /// base result is returned whatever the subscription outcome.
        /// </summary>
        public override int OnConnect()
        {
			_smsNotificationService.Start();
			 _sendSmsService.Start();

            if (!_smsNotificationSendSuccess)
            {
				_smsNotificationSendSuccess = StartSmsNotification();
            }
			return base.OnConnect();
		}

        /// <summary>
        /// Stops both hosts and unsubscribes only if subscribed, clearing the flag so the next
        /// OnConnect subscribes again; the polling timers keep whatever state OnConfigure gave
        /// them.
        /// </summary>
        public override void OnDisconnect()
        {
			_smsNotificationService.Stop();
			_sendSmsService.Stop();

			if (_smsNotificationSendSuccess)
            {
                StopSmsNotification();
                _smsNotificationSendSuccess = false;
            }
			base.OnDisconnect();
		}

        public override void OnShutdown()
        {
            // Reuses OnDisconnect so shutdown also stops the hosts and unsubscribes.
            this.OnDisconnect();
            base.OnShutdown();
        }

        /// <summary>
        /// Reads each setting by its form control name with a default, then gives both hosts their
        /// listening URLs and re-arms the timers, so new intervals take effect at once; relies on
        /// OnInit having created the hosts and timers.
        /// </summary>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
			base.OnConfigure(settings, error);
            OzValueProperties valueProperty;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSmsNotificationUrl", settings, "http://0.0.0.0:0000/SmsNotificationManagerService/services/SmsNotificationManager/", error);
			_smsNotificationUrl = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbGetReceivedSmsUrl", settings, "http://0.0.0.0:0000/ReceiveSmsService/services/ReceiveSms/", error);
			_getReceivedSmsUrl = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSendSmsUrl", settings, "http://0.0.0.0:0000/SendSmsService/services/SendSms/", error);
			_sendSmsUrl = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbDeliveryStatusUrl", settings, "http://0.0.0.0:0000/SendSmsService/services/SendSms/", error);
			_deliveryStatusUrl = valueProperty.GetStringParamValue;

            valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbDeliveryReceiptUrl", settings, "", error);
			_deliveryReceiptUrl = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbIncomingMessageUrl", settings, "", error);
			_incomingMessageUrl = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSpId", settings, "", error);
			_spId = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSpPassword", settings, "", error);
			_spPassword = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbServiceId", settings, "", error);
			_serviceId = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCorrelator", settings, "", error);
			_correlator = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSmsServiceActivationNumber", settings, "", error);
			_smsServiceActivationNumber = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCriteria", settings, "", error);
			_criteria = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "cbAutoGenerateCorrelator", settings, error);
			_autoGenerateCorrelator = valueProperty.GetBoolParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbRegistrationIdentifier", settings, "", error);
			_registrationIdentifier = valueProperty.GetStringParamValue;

			// The default "0" leaves received-SMS polling off.
			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbGetReceivedSmsInterval", settings, "0", error);
			_getReceivedSmsInterval = valueProperty.GetStringParamValue;

			ArrayList valuerange = new ArrayList();
			valuerange.Add("Notify");
			valuerange.Add("Get");
			valueProperty = OzValueValidator.CheckValue(SmsServer.Logwriter, "RequestMethod", settings, valuerange, "Notify", false, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			// Only "Notify", in any letter case, selects Notify; any other value gives Get.
			_sendSmsMode = (valueProperty.GetStringParamValue.ToLower() == "notify") ? SendSmsMode.Notify : SendSmsMode.Get;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbBundleId", settings, "", error);
			_bundleId = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbOa", settings, "", error);
			_oa = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "TbFa", settings, "", error);
			_fa = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbLinkId", settings, "", error);
			_linkId = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbPresentId", settings, "", error);
			_presentId = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbOathToken", settings, "", error);
			_oathToken = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbSenderName", settings, "", error);
			_senderName = valueProperty.GetStringParamValue;

			// The status interval, in hours, comes from the tbCheckSmsGet control; the empty
			// default parses to 0 and keeps that timer off.
			valueProperty = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCheckSmsGet", settings, "", error);
			_getSmsDeliveryStatusInterval = valueProperty.GetStringParamValue;

			valueProperty = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "cbUseUserSenderName", settings, error);
			_useUserSenderName = valueProperty.GetBoolParamValue;
			
			// The incoming-message host gets _incomingMessageUrl and the receipt host gets
			// _deliveryReceiptUrl.
			_smsNotificationService.SetBaseAddress(_incomingMessageUrl);
			_sendSmsService.SetBaseAddress(_deliveryReceiptUrl);

			SetTimers();
        }

		/// <summary>
		/// Parses both intervals with TryParse, whose failure yields 0; the received-SMS value
		/// counts seconds and the status value counts hours. Example: "30" and "2" give 30,000 ms
		/// and 7,200,000 ms, while "abc" gives 0 and that timer stays stopped.
		/// </summary>
		private void SetTimers()
		{
			int getReceivedSmsInterval;
			int getSmsDeliveryInterval;

			Int32.TryParse(_getReceivedSmsInterval, out getReceivedSmsInterval);
			Int32.TryParse(_getSmsDeliveryStatusInterval, out getSmsDeliveryInterval);

			TimeSpan getReceivedSmsTimeSpan = new TimeSpan(0, 0, getReceivedSmsInterval);
			TimeSpan getSmsDeliveryTimeSpan = new TimeSpan(getSmsDeliveryInterval, 0, 0);

			SetTimer(_getReceivedSmsTimer, getReceivedSmsTimeSpan);
			SetTimer(_getSmsDeliveryStatusTimer, getSmsDeliveryTimeSpan);
		}

		/// <summary>
		/// Stops the timer first and restarts it only for a non-zero interval, so a zero setting
		/// turns polling off instead of leaving an old interval running.
		/// </summary>
		private void SetTimer(System.Timers.Timer timer, TimeSpan timeSpan)
		{
			timer.Stop();

			double interval = timeSpan.TotalMilliseconds;

			if (interval != 0)
			{
				timer.Interval = interval;
				timer.Start();
			}
		}

		private string GenerateCorrelator()
		{
			// For a 36-character GUID string ToIntId already returns eight digits, and the
			// Substring keeps those eight.
			return ToIntId(Guid.NewGuid().ToString()).Substring(0, 8);
		}

		/// <summary>
		/// Hashes ASCII bytes, so any non-ASCII character becomes '?' before hashing, and writes
		/// the 16-byte MD5 as 32 uppercase hex characters.
		/// </summary>
		private string CalculateMd5Hash(string input)
		{
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			StringBuilder sb = new StringBuilder();
			foreach (byte t in hash)
			{
				sb.Append(t.ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Replaces each character with the last decimal digit of its UTF-16 code, e.g. 'a' (97)
		/// gives 7, '-' (45) gives 5, '0' (48) gives 8, so a 36-character GUID string yields 36
		/// digits. A leading 0 becomes 1, then only the last eight digits are kept and a leading 0
		/// there also becomes 1; an empty input returns an empty string.
		/// </summary>
		private string ToIntId(string messageId)
		{
			string result = String.Empty;

			foreach (var character in messageId)
			{
				char value = (char)(character % 10);
				// Appending the int writes its decimal text, a single digit since the value is 0
				// to 9.
				result += (int)value;
			}

			if (result.Length > 0 && result[0] == '0')
			{
				result = "1" + result.Substring(1);
			}

			// Example: 36 digits ending in 05831271 are cut to 05831271, then become 15831271.
			if (result.Length > 8)
			{
				result = result.Substring(result.Length - 8);
				if (result[0] == '0')
				{
					result = "1" + result.Substring(1);
				}
			}

			return result;
		}

		/// <summary>
		/// Subscribes _incomingMessageUrl with the current correlator, activation number and
		/// criteria; returns true on a non-null response or when the error text contains
		/// "Duplicate", and false after logging any other failure.
		/// </summary>
		public bool StartSmsNotification()
		{
            string timeStamp = _timeStamp;
            string password = CalculateMd5Hash(_spId + _spPassword + timeStamp);

            if (_autoGenerateCorrelator)
            {
                // Stored in the field so StopSmsNotification later sends the same correlator.
                _correlator = GenerateCorrelator();
            }

            startSmsNotificationRequest request = new startSmsNotificationRequest
            {
                Header = new RequestSOAPHeader() { spId = _spId, spPassword = password, serviceId = _serviceId, timeStamp = timeStamp },
                Body = new startSmsNotification() {
                    reference = new SimpleReferenceNotification() {
                        endpoint = _incomingMessageUrl,
                        correlator = _correlator,
                        interfaceName = "notifySmsReception"
                    },
                    smsServiceActivationNumber = _smsServiceActivationNumber,
                    criteria = _criteria },
                Url = _smsNotificationUrl,
                MainInstance = this
            };

            try
            {
				return OzSmsNotificationImpl.SendStartSmsNotification(request) != null;
            }
            catch (Exception e)
            {
				//Already registered
				if (e.Message.Contains("Duplicate"))
				{
					// Counting this as success lets OnConnect mark the subscription active so
					// OnDisconnect will stop it.
					return true;
				}

				Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION, "MSG", e.Message);
				return false;
			}
		}

		/// <summary>
		/// Unsubscribes by _correlator, the value the last StartSmsNotification used; failures are
		/// only logged, and OnDisconnect clears its flag either way.
		/// </summary>
		public void StopSmsNotification()
        {
			string timeStamp = _timeStamp;
            string password = CalculateMd5Hash(_spId + _spPassword + timeStamp);

            stopSmsNotificationRequest request = new stopSmsNotificationRequest
            {
                Header = new RequestSOAPHeader() { spId = _spId, spPassword = password, serviceId = _serviceId, timeStamp = timeStamp },
                Body =  new stopSmsNotification { correlator = _correlator },
                Url = _smsNotificationUrl,
                MainInstance = this,
            };

            try
            {
				OzSmsNotificationImpl.SendStopSmsNotification(request);
            }
            catch (Exception e)
            {
				Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION, "MSG", e.Message);
			}
		}
		#endregion
	}
}

using Ozeki.Ext.ParlayX.Sources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Timers;
using System.Xml;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    /// <summary>
    /// Ozeki software connection designed specifically to connect to Webservice MTN. <br />
    /// Webservice MTN provides SMS based technology via XML / SOAP protocol.<br />
    /// Method: INNER (external software using this connection)
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_DriverMtnCameroon")]
    [OzA_NiceTypeName("Cameroon, MTN ParlayX Connection", ShortName = "MTN")]
    [OzA_Icon("MTN_Gray.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the protocol configuration details for sending messages.", GroupBoxWidth = "500px")]
    [OzA_Description(Order = 110000,
        DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
        Description = "Set up a connection to Webservice MTN (Cameroon service provider) using Ozeki SMS Gateway software. "
                    + "Webservice MTN provides SMS based technology via XML / SOAP protocol. "
                    + "This connection allows you to accept incoming messages, receive SMS messages either in 'Get' or 'Notify' mode "
                    + " and also supports delivery report processing.")]
    public class OzC_DriverMtnCameroon : OzC, IOzSMSConnection, IOzUpdateNotification
    {
        #region Braodcast
        /// <summary>
        /// Guards _requestIdentifiers. In() adds to the list, and the status timer drains it on a
        /// pool thread.
        /// </summary>
        private object _lockObj = new object();
        private List<OzMessage> _requestIdentifiers = new List<OzMessage>();
        #endregion

        #region Constants

        /// <summary>
        /// Id of the MTN Cameroon connection icon.<br />
        /// </summary>
        public const string MTNCameroon_icon = "MTN_Gray.svg";

        #endregion

        #region Private Fields

        /// <summary>
        /// Indicates if SMS NOTIFICATION Start SMS request has been sent at least once.
        /// </summary>
        private bool _smsNotificationSendSuccess;

        /// <summary>
        /// System.Timers handlers run on pool threads. They can overlap each other and calls to
        /// In().
        /// </summary>
        private Timer _getReceivedSmsTimer;

        private Timer _getSmsDeliveryStatusTimer;

#if PARLAYX_HOSTING
        private OzSmsNotification_NotifySmsReceptionImpl _notifySmsReceptionObj;
        private OzSmsNotification_NofitySmsDeliveryReceiptImpl _deliveryReceiptObj;

        /// <summary>
        /// Both hosts are created in PerformInitLoadedOrCreated, which must run before
        /// HandleOnUpdated, connect or disconnect use them.
        /// </summary>
        private OzMtnCameroon_WebServiceHost _smsNotificationService;
        /// <summary>
        /// This host serves the delivery-receipt callback, so it listens on
        /// NotifySMSDeliveryReceiptURL.
        /// </summary>
        private OzMtnCameroon_WebServiceHost _sendSmsService;
#endif

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns with the configuration object as an ozeki specific configuration component. 
        /// </summary>
        public OzConf_DriverMtnCameroon ConfigOfImpl { get { return Config as OzConf_DriverMtnCameroon; } }

        #endregion

        #region Log definitions

        //Errors
        private const int ERROR_BASE = 6100;
        /// <summary>
        /// Codes fall into ranges: errors are 6101–6109, warnings 6110–6119 and infos 6121–6124.
        /// getLogLevel picks the log level from these ranges.
        /// </summary>
        public const int OZDRVMTN_ERROR_ERRORSTARTINGSERVICEHOST = ERROR_BASE + 1;
        public const int OZDRVMTN_ERROR_ERRORSTOPPINGSERVICEHOST = ERROR_BASE + 2;
        public const int OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION = ERROR_BASE + 3;
        public const int OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION = ERROR_BASE + 4;
        public const int OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS = ERROR_BASE + 5;
        public const int OZDRVMTN_ERROR_ERRORDURINGSENDSMS = ERROR_BASE + 6;
        public const int OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS = ERROR_BASE + 7;
        public const int OZDRVMTN_ERROR_ERRORWHILESENDING = ERROR_BASE + 8;
        public const int OZDRVMTN_ERROR_EMPTYREQUEST = ERROR_BASE + 9;

        //Warnings
        private const int WARN_BASE = ERROR_BASE + 10;

        //Infos
        private const int INFO_BASE = WARN_BASE + 10;
        public const int OZDRVMTN_INFO_SERVICEHOSTSTARTED = INFO_BASE + 1;
        public const int OZDRVMTN_INFO_SERVICEHOSTSTOPPED = INFO_BASE + 2;
        public const int OZDRVMTN_INFO_DELIVERYREPORTRECEIVED = INFO_BASE + 3;
        public const int OZDRVMTN_INFO_SMSRECEPTIONRECEIVED = INFO_BASE + 4;

        #endregion

        #region OzC

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_DriverMtnCameroon();
        }

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            var ret = base.HandleOnUpdated(type);

            string notifySmsReceptionUrl = ConfigOfImpl.NotifySMSReceptionURL;
            string notifySmsDeliveryReceiptUrl = ConfigOfImpl.NotifySMSDeliveryReceiptURL;

            switch (type)
            {
                case OzUpdateEventType.Added:
                case OzUpdateEventType.Updated:
                case OzUpdateEventType.Loaded:
                    // Base addresses are reapplied on create, load and every settings change, so
                    // the hosts follow edited URLs.
#if PARLAYX_HOSTING
                    _smsNotificationService.SetBaseAddress(notifySmsReceptionUrl);
                    _sendSmsService.SetBaseAddress(notifySmsDeliveryReceiptUrl);
#endif
                    break;
            }

            return ret;
        }

        protected override void PerformConnect()
        {
            // The listeners start before registration, so messages pushed right after it already
            // have an endpoint.
#if PARLAYX_HOSTING
            _smsNotificationService.Start();
            _sendSmsService.Start();
#endif

            // Registration happens once per connection. A failed attempt leaves the flag false, so
            // the next connect retries.
            if (!_smsNotificationSendSuccess)
            {
                _smsNotificationSendSuccess = StartSmsNotification();
            }

            SetTimers();
            // Connected is reported even when registration failed.
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
#if PARLAYX_HOSTING
            _smsNotificationService.Stop();
            _sendSmsService.Stop();
#endif

            // Unregisters only when registration succeeded. Resetting the flag makes the next
            // connect register again.
            if (_smsNotificationSendSuccess)
            {
                StopSmsNotification();
                _smsNotificationSendSuccess = false;
            }

            CallOnDisconnected();
        }

        private string _timeStamp
        {
            get
            {
                // Produces 14 digits. The clock is read on every access.
                return OzDateTime.Now.ToString("yyyyMMddHHmmss");
            }
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

#if PARLAYX_HOSTING
            // The hosts are built around these instances, so they are created first.
            _notifySmsReceptionObj = new OzSmsNotification_NotifySmsReceptionImpl(this);
            _deliveryReceiptObj = new OzSmsNotification_NofitySmsDeliveryReceiptImpl(this);

            _smsNotificationService = new OzMtnCameroon_WebServiceHost(typeof(IOzSmsNotification_NofitySmsReception), _notifySmsReceptionObj, this);
            _sendSmsService = new OzMtnCameroon_WebServiceHost(typeof(IOzSmsNotification_NofitySmsDeliveryReceipt), _deliveryReceiptObj, this);
#endif
            // AutoReset keeps the timer firing. Enabled stays false until SetTimer starts it with
            // a nonzero interval.
            _getReceivedSmsTimer = new Timer { AutoReset = true, Enabled = false };
            _getReceivedSmsTimer.Elapsed += GetReceivedSmsTimer_Elapsed;

            _getSmsDeliveryStatusTimer = new Timer { AutoReset = true, Enabled = false };
            _getSmsDeliveryStatusTimer.Elapsed += GetSmsDeliveryStatusTimer_Elapsed;
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();

            CreatePower(typeof(OzPowerFolderList));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerUninstall));
        }

        private void GetReceivedSmsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetReceivedSms();
        }

        /// <summary>
        /// Polls the operator for queued incoming messages and passes each one on through Msg.Out.
        /// </summary>
        private void GetReceivedSms()
        {
            getReceivedSmsRequest request = new getReceivedSmsRequest
            {
                Header = getRequestSOAPHeader(),
                Body = new getReceivedSms { registrationIdentifier = ConfigOfImpl.RegistrationIdentifier },
                Url = ConfigOfImpl.GetReceivedSMSURL,
                MainInstance = this
            };

            try
            {
                var smsMessages = OzGetReceivedSmsImpl.SendGetReceivedSms(request).SmsMessages;

                foreach (var smsMessage in smsMessages)
                {
                    // Each received message gets a new local 8-digit ID. Substring(4) drops the
                    // four-character "tel:" prefix. A shorter address throws, and the catch ends
                    // the rest of the batch.
                    var message = new OzMessage()
                    {
                        ID = GenerateCorrelator(),
                        FromConnection = ID,
                        //remove tel: from the address
                        FromAddress = smsMessage.SenderAddress.Substring(4),
                        ToAddress = string.Empty,
                        Text = smsMessage.Message,
                        ReceivedDate = smsMessage.DateTime
                    };

                    Msg.Out(message);
                }
            }
            catch (Exception ex)
            {
                Logger(OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS, ex.Message);
            }
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages are never sent to the operator.
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Ignored;
            }

            OzMessage message = task.Message;
            // This is a temporary ID that travels as the receipt correlator in the request.
            message.ID = GenerateCorrelator();

            sendSmsRequest request = getSendSmsRequest(message);

            try
            {
                sendSmsResponse response = OzSendSmsImpl.SendSms(request);

                if (response == null)
                {
                    Logger(OZDRVMTN_ERROR_ERRORWHILESENDING, "Empty response received from server.");
                    return OzProcResult.Failed;
                }

                if (string.IsNullOrEmpty(response.result))
                {
                    Logger(OZDRVMTN_ERROR_ERRORWHILESENDING, "Unknown error has occured.");
                    return OzProcResult.Failed;
                }

                // The operator's result replaces the local ID. In Get mode the status query uses
                // this value as its requestIdentifier.
                message.ID = response.result;

                if (ConfigOfImpl.StatusReportMode == OzStatusReportMode.Get)
                {
                    lock (_lockObj)
                    {
                        _requestIdentifiers.Add(message);
                    }
                }

                // Successful sends also return Ignored. Only failures return Bad.
                return OzProcResult.Ignored;
            }
            catch (Exception ex)
            {
                Logger(OZDRVMTN_ERROR_ERRORDURINGSENDSMS, ex.Message);
                return OzProcResult.Failed;
            }
        }

        private sendSmsRequest getSendSmsRequest(OzMessage message)
        {
            // UseSenderName chooses between the originator's address and the configured
            // SenderName.
            string senderName = ConfigOfImpl.UseSenderName ? message.FromAddress : ConfigOfImpl.SenderName;

            // The recipient keeps its "tel:" prefix. setRequestSOAPHeader adds the send-only
            // optional header fields.
            return new sendSmsRequest
            {
                Header = setRequestSOAPHeader(),
                Body = new sendSms
                {
                    //do not remove "tel:" from address
                    addresses = new[] { "tel:" + message.ToAddress },
                    senderName = senderName,
                    message = message.Text,
                    receiptRequest = new OzSimpleReferenceSendSms
                    {
                        EndPoint = ConfigOfImpl.DeliveryStatusURL,
                        Correlator = message.ID,
                        InterfaceName = "SmsNotification"
                    }
                },
                Url = ConfigOfImpl.SendSMSURL,
                MainInstance = this
            };
        }

        #endregion

        #region Logging

        public void Logger(int errorCode, string message = null)
        {
            // A null detail is concatenated as empty text.
            string errorMsg = getMessageDescr(errorCode, message);
            LogLevel level = getLogLevel(errorCode);
            OzLogger.Log(LogSource, level, errorMsg);
        }

        private static string getMessageDescr(int errorCode, string message)
        {
            switch (errorCode)
            {
                //Errors
                case OZDRVMTN_ERROR_ERRORSTARTINGSERVICEHOST:
                    return "Error occured while starting the Service Host: " + message +
                        " The Service Host will not function properly.";
                case OZDRVMTN_ERROR_ERRORSTOPPINGSERVICEHOST:
                    return "Error occured while stopping the Service Host: " + message;
                case OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION:
                    return "Error occured while issueing startSmsNotification: " + message;
                case OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION:
                    return "Error occured while issueing stopSmsNotification: " + message;
                case OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS:
                    return "Error occured while issueing getReceivedSms: " + message;
                case OZDRVMTN_ERROR_ERRORDURINGSENDSMS:
                    return "Error occured while sending message: " + message;
                case OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS:
                    return "Error occured while issueing getSmsDeliveryStatus: " + message;
                case OZDRVMTN_ERROR_ERRORWHILESENDING:
                    return "Error occured while sending message: " + message;
                case OZDRVMTN_ERROR_EMPTYREQUEST:
                    return "Error occured while receiving an incoming request from SMSC: "
                        + "empty request received";
                // Info
                case OZDRVMTN_INFO_SERVICEHOSTSTARTED:
                    return "Service Host successfully started and is listening on " + message;
                case OZDRVMTN_INFO_SERVICEHOSTSTOPPED:
                    return "Service Host stopped.";
                case OZDRVMTN_INFO_DELIVERYREPORTRECEIVED:
                    return "Delivery report received from SMSC: " + message;
                case OZDRVMTN_INFO_SMSRECEPTIONRECEIVED:
                    return "SMS message received. Message ID: " + message;
                default:
                    return "Unknown error code";
            }
        }

        /// <summary>
        /// Codes outside every range are logged as Alert, including unknown ones.
        /// </summary>
        private LogLevel getLogLevel(int errorCode)
        {
            if (isError(errorCode))
            {
                return LogLevel.Error;
            }
            else if (isInfo(errorCode))
            {
                return LogLevel.Info;
            }
            else if (isWarning(errorCode))
            {
                return LogLevel.Warning;
            }
            else
            {
                return LogLevel.Error;
            }
        }

        private bool isError(int errorCode)
        {
            return errorCode >= ERROR_BASE && errorCode < WARN_BASE;
        }

        private bool isWarning(int errorCode)
        {
            return errorCode >= WARN_BASE && errorCode < INFO_BASE;
        }

        private bool isInfo(int errorCode)
        {
            // The upper bound is INFO_BASE + 10, which is 6130.
            return errorCode >= INFO_BASE && errorCode < (INFO_BASE + 10);
        }


        #endregion

        #region SPUI

        #region GetSmsDeliveryStatus

        private void GetSmsDeliveryStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetSmsDeliveryStatus();
        }

        /// <summary>
        /// Each queued message is queried once. The list is cleared even for queries that failed.
        /// </summary>
        private void GetSmsDeliveryStatus()
        {
            if (_requestIdentifiers.Count == 0)
            {
                return;
            }
            // In() blocks on this lock while the status requests run.
            lock (_lockObj)
            {
                foreach (var item in _requestIdentifiers)
                {
                    getSmsDeliveryStatusRequest request = new getSmsDeliveryStatusRequest
                    {
                        Header = getRequestSOAPHeader(),
                        Body = new getSmsDeliveryStatus { requestIdentifier = item.ID, },
                        Url = ConfigOfImpl.SendSMSURL,
                        MainInstance = this
                    };

                    try
                    {
                        var deliveryInformations = OzSendSmsImpl.SendGetSmsDeliveryStatus(request);

                        foreach (var deliveryInformation in deliveryInformations)
                        {
                            OzUtilities.ProcessDeliveryInformation(this, deliveryInformation, item.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger(OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS, ex.Message);
                    }
                }

                _requestIdentifiers.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Returns true on a non-null response. It also returns true when the error message
        /// contains "Duplicate", treating an existing registration as success.
        /// </summary>
        public bool StartSmsNotification()
        {
            try
            {
                var result = OzSmsNotificationImpl.SendStartSmsNotification(getStartRequest());
                return result != null;
            }
            catch (Exception ex)
            {
                // if it is duplicate Sms Notification it's not a problem
                if (ex.Message.Contains("Duplicate"))
                {
                    return true;
                }
                Logger(OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION, ex.Message);
                return false;
            }
        }

        private startSmsNotificationRequest getStartRequest()
        {
            return new startSmsNotificationRequest
            {
                Header = getRequestSOAPHeader(),
                Body = new startSmsNotification
                {
                    reference = new OzSimpleReferenceNotification
                    {
                        EndPoint = ConfigOfImpl.NotifySMSReceptionURL,
                        Correlator = getCorrelator(),
                        InterfaceName = "notifySmsReception"
                    },
                    smsServiceActivationNumber = ConfigOfImpl.SmsServiceActivationNumber,
                    criteria = ConfigOfImpl.Criteria
                },
                Url = ConfigOfImpl.SMSNotificationServiceURL,
                MainInstance = this
            };
        }

        public void StopSmsNotification()
        {
            try
            {
                // Failures are only logged. The caller clears its flag either way.
                OzSmsNotificationImpl.SendStopSmsNotification(getStopRequest());
            }
            catch (Exception ex)
            {
                Logger(OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION, ex.Message);
            }
        }

        private stopSmsNotificationRequest getStopRequest()
        {
            return new stopSmsNotificationRequest
            {
                Header = getRequestSOAPHeader(),
                Body = new stopSmsNotification { correlator = getCorrelator(), },
                Url = ConfigOfImpl.SMSNotificationServiceURL,
                MainInstance = this
            };
        }

        /// <summary>
        /// Builds both intervals from the settings. For example, 30 seconds gives 30,000 ms and 2
        /// hours gives 7,200,000 ms.
        /// </summary>
        private void SetTimers()
        {
            TimeSpan timeLimit = new TimeSpan(0, 0, ConfigOfImpl.SMSMessagesCheckingTimeLimit);
            TimeSpan downloadStatusReportHoursInterval = new TimeSpan(ConfigOfImpl.DownloadStatusReportHoursInterval, 0, 0);

            SetTimer(_getReceivedSmsTimer, timeLimit);
            SetTimer(_getSmsDeliveryStatusTimer, downloadStatusReportHoursInterval);
        }

        private void SetTimer(Timer timer, TimeSpan timeSpan)
        {
            // The timer is always stopped first, so a zero interval leaves it off. Timer.Interval
            // rejects values that are not positive.
            timer.Stop();

            double timeInterval = timeSpan.TotalMilliseconds;

            if (timeInterval == 0)
            {
                return;
            }

            timer.Interval = timeInterval;
            timer.Start();
        }

        /// <summary>
        /// With autogeneration on, each call returns a different value.
        /// </summary>
        private string getCorrelator()
        {
            string correlator = ConfigOfImpl.Correlator;

            if (ConfigOfImpl.AutogenerateCorrelatorValue)
            {
                correlator = GenerateCorrelator();
            }

            return correlator;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Setting up the SOAPHeader for every request
        /// except those sent via 'notifySmsReception' command.<br />
        /// </summary>
        /// <returns>RequestSOAPHeader which will be specified in the requests SOAP Body</returns>
        private OzRequestSOAPHeader getRequestSOAPHeader()
        {
            string serviceID = ConfigOfImpl.ServiceID;
            // The timestamp is read once, so the hash and the TimeStamp field carry the same
            // value.
            var timeStamp = _timeStamp;
            var spId = ConfigOfImpl.SPID;
            var spPassword = ConfigOfImpl.SPPassword;
            // Only the hash reaches the request. Encoding.ASCII turns non-ASCII characters into
            // '?' before hashing.
            var hashValue = CalculateMd5Hash(spId + spPassword + timeStamp);

            return new OzRequestSOAPHeader
            {
                SpID = spId,
                SpPassword = hashValue,
                ServiceID = serviceID,
                TimeStamp = timeStamp
            };
        }

        /// <summary>
        /// Starts from the common header. Empty optional fields become null, so they are treated as
        /// unset.
        /// </summary>
        private OzRequestSOAPHeader setRequestSOAPHeader()
        {
            var bundleId = ConfigOfImpl.BundleID;
            var oA = ConfigOfImpl.OA;
            var fa = ConfigOfImpl.FA;
            var linkId = ConfigOfImpl.LinkID;
            var presentId = ConfigOfImpl.PresentID;
            var oAuth = ConfigOfImpl.OathToken;
            var requestSoapHeader = getRequestSOAPHeader();

            requestSoapHeader.BundleID = string.IsNullOrEmpty(bundleId) ? null : bundleId;
            requestSoapHeader.OA = string.IsNullOrEmpty(oA) ? null : oA;
            requestSoapHeader.FA = string.IsNullOrEmpty(fa) ? null : fa;
            requestSoapHeader.LinkID = string.IsNullOrEmpty(linkId) ? null : linkId;
            requestSoapHeader.PresentID = string.IsNullOrEmpty(presentId) ? null : presentId;
            requestSoapHeader.OAuthToken = string.IsNullOrEmpty(oAuth) ? null : oAuth;

            return requestSoapHeader;
        }

        #endregion

        /// <summary>
        /// The result is always 8 digits and never starts with 0.
        /// </summary>
        private static string GenerateCorrelator()
        {
            string messageId = Guid.NewGuid().ToString();

            string id = ToIntId(messageId);

            if (id.Length > 8)
            {
                return id.Substring(0, 8);
            }

            return id;
        }

        private static string CalculateMd5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            foreach (byte t in hash)
            {
                // "X2" gives uppercase hex, which is 32 characters for the 16-byte MD5.
                sb.Append(t.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps every character to its UTF-16 code modulo 10, one digit per character, so a
        /// 36-character GUID string yields 36 digits. For example, "9c0e41a0" has codes
        /// 57,99,48,101,52,49,97,48 and becomes "79812978".
        /// </summary>
        private static string ToIntId(string messageId)
        {
            string intId = string.Empty;

            foreach (char item in messageId)
            {
                char ch = (char)(item % 10);
                intId += (int)ch;
            }

            // The characters 'd', '2' and '-' can map to 0, so a leading 0 is forced to 1.
            if ((intId.Length > 0) && (intId[0] == '0'))
            {
                intId = "1" + intId.Substring(1);
            }

            if (intId.Length > 8)
            {
                // Keeps the last 8 digits, then forces a nonzero first digit again.
                intId = intId.Substring(intId.Length - 8);

                if (intId[0] == '0')
                {
                    intId = "1" + intId.Substring(1);
                }
            }

            return intId;
        }
    }

    /// <summary>
    /// Only AfterReceiveRequest does any work. The other hooks leave messages unchanged.
    /// </summary>
    public class RequestMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        public OzC_DriverMtnCameroon MainInstance
        {
            get;
            set;
        }

        public RequestMessageInspector(OzC_DriverMtnCameroon mainInstance)
        {
            this.MainInstance = mainInstance;
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
        {
            return null;
        }

        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            return;
        }

        public object AfterReceiveRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Errors while reading headers are swallowed, so an incoming request is never rejected
            // here.
            try
            {
                var headerCount = request.Headers.Count;
                string linkID = "";

                for (int headerCounter = 0; headerCounter < headerCount; headerCounter++)
                {
                    // A top-level header name is compared case-insensitively. The element inside
                    // NotifySOAPHeader must be exactly "linkid".
                    if (request.Headers[headerCounter].Name.ToLower().Equals("linkid"))
                    {
                        linkID = request.Headers.GetHeader<string>(headerCounter);
                        break;
                    }
                    // The scan stops at the first NotifySOAPHeader, whether or not it contains a
                    // linkid.
                    if (request.Headers[headerCounter].Name.Equals("NotifySOAPHeader"))
                    {
                        XmlReader reader = request.Headers.GetReaderAtHeader(headerCounter);
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("linkid"))
                            {
                                linkID = reader.ReadElementContentAsString();
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
            }
            // A null correlation state is handed to BeforeSendReply.
            return null;
        }

        public void BeforeSendReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            return;
        }
    }

#if PARLAYX_HOSTING
    /// <summary>
    /// Attaches a new RequestMessageInspector to every endpoint of the host it is added to.
    /// </summary>
    public class RequestMessageInspectorBehaviour : IServiceBehavior
    {
        public OzC_DriverMtnCameroon MainInstance
        {
            get;
            set;
        }

        public RequestMessageInspectorBehaviour(OzC_DriverMtnCameroon mainInstance)
        {
            this.MainInstance = mainInstance;
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        { }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
            return;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Only a ChannelDispatcher exposes endpoint dispatchers. Other dispatcher kinds
                // are skipped.
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                if (channelDispatcher != null)
                {
                    foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        RequestMessageInspector inspector = new RequestMessageInspector(this.MainInstance);
                        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
                    }
                }
            }
        }
    }
#endif

    /// <summary>
    /// The elements are unqualified, so Address and DeliveryStatus serialize without the ParlayX
    /// namespace. Address is typed as anyURI.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
    public class OzDeliveryInformation
    {
        [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "anyURI")]
        public string Address { get; set; }

        [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OzDeliveryStatus DeliveryStatus { get; set; }
    }
}

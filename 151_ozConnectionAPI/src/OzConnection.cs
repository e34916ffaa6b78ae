using System;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using CyneTra;

namespace ozConnectionAPI {
    // Delivery status informaton
    public class OzConnectionDeliveryReport {
        /// <summary>
        /// Address strings are stored as given; nothing in this class checks or normalises their
        /// format.
        /// </summary>
        public string Sender;                   // sender of SMS e.g. "+11234567890"
        public string Receiver;                 // received by e.g. "+11234567890"
        public string ReferenceMessageId;       // this is the SMS MessageId
        public DeliveryStatus StatusCode;       // 0,2,3,4,5
        public string StatusString {
            get {
                // Any StatusCode outside the five named members, including 1, falls through to the
                // default text.
                switch (StatusCode) {
                    case DeliveryStatus.DELIVERY_UNKNOWN: return "delivery state unknown";
                    case DeliveryStatus.DELIVERED_TO_HANDSET: return "delivered to handset";
                    case DeliveryStatus.DELIVERY_FAILED: return "delivery failed";
                    case DeliveryStatus.DELIVERY_ENROUTE: return "delivery enroutesd";
                    case DeliveryStatus.DELIVERY_EXPIRED: return "delivery expired";
                    default: return "delivery state unknown";
                }
            }
        }
        /// <summary>
        /// Starts empty instead of null, so a report that sets no message still gives a usable
        /// string.
        /// </summary>
        public string StatusMessage = "";
        public string ErrorMessage = "";

        /// <summary>
        /// Both times default to the moment the report object is created; a connection that knows
        /// the real times must overwrite them.
        /// </summary>
        public DateTime SentTime = DateTime.Now;               // time it was sent from SMS center
        public DateTime ReceivedTime = DateTime.Now;           // time it was recevied at the receiveing device
        
    } // OzConnectionDeliveryReport


    // This is namelly the description of the connection
    public class OzConnectionDescription {
        /// <summary>
        /// Nothing here enforces the 0-1000 range; an unset Order stays 0.
        /// </summary>
        public int Order;   // orders the loading sequence of the service provider connections, 0-1000

        public string ServiceProviderConnectionName = "Sample Connection";
        public string ServiceProviderConnectionIcon80X56 = "appicon.gif";
        public string ServiceProviderConnectionDescription = "This is a sample service provider connection";
        public string ServiceProviderConnectionDescriptionShort = "This is sample service provider connection";
        public string ServiceProviderProtocol = "Connection"; 
        public string Page = "Instant messaging connections (IM)";
        public string LicenceName = "ALL";
    } // OzConnectionDescription

    /// <summary>
    /// Base class for connection modules: every handler has a harmless default, so a module
    /// overrides only the events it handles.
    /// </summary>
    public class OzConnectionEventsImpl
        : IConnectionEvents {
        public IConnection SmsServer;

        /// <summary>
        /// Every connection starts out usable in trial mode and by all; a subclass can narrow
        /// AllowedByAll through the protected setter.
        /// </summary>
        public OzConnectionEventsImpl() {
            this.AllowedInTrial = true;
            this.AllowedByAll = true;
        }

        /// <summary>
        /// OnGetDescription returns this same instance on every call, so a caller that changes it
        /// changes what later callers see.
        /// </summary>
        protected OzConnectionDescription Description = new OzConnectionDescription();

        // distributes the specific events by calling respective branches
        public void DoAssemblyLoaded(string assemblyPath) {
            this.OnLoaded(assemblyPath);
        }

        /// <summary>
        /// SmsServer must be stored before OnInit runs, because OnInit overrides may call back into
        /// the host.
        /// </summary>
        public void DoInit(IConnection myServer) {
            SmsServer = myServer;
            this.OnInit();
        }

        public virtual void OnLoaded(string assemblyPath) {
        }
        public virtual void OnInit() {
        }
        public virtual void OnStart() {
        }
        public virtual OzConnectionDescription OnGetDescription() {
            return Description;
        }
        /// <summary>
        /// Throws NullReferenceException if called before DoInit has set SmsServer.
        /// </summary>
        public virtual string OnGetNiceName() {
            return SmsServer.NiceName;
        }
        /// <summary>
        /// Null means the connection has no configuration form.
        /// </summary>
        public virtual Form OnGetConfigformControl() {
            return null;
        }
        public virtual void OnConfigure(ozHashtable settings, System.Text.StringBuilder error) {
        }
        public const int CONNSTATE_NOTCONNECTED = 0;        // IDLE
        public const int CONNSTATE_CONNECTED = 1;           // CONNECTED
        /// <summary>
        /// By default every connect attempt reports success with no work done; a real connection
        /// overrides this and returns CONNSTATE_NOTCONNECTED on failure.
        /// </summary>
        public virtual int OnConnect() {
            return CONNSTATE_CONNECTED;
        }
        public virtual void OnDisconnect() {
        }
        /// <summary>
        /// These four flags default to false, so unless overridden text is sent as plain text and
        /// not segmented.
        /// </summary>
        public virtual bool SendTextAsBinary () { return false; }
        public virtual bool SendMultipartTextAsBinary () { return false; }
        public virtual bool SendUnicodeTextAsBinary ()  { return false; }
        public virtual bool SendSegmented() { return false; }

        public bool AllowedByAll { get; protected set; }
        public bool AllowedInTrial { get; set; }

        public const int SUBMIT_ACCEPTED = 0;
        public const int SUBMIT_REJECTED = 1;
        public const int SUBMIT_WAITFORRESULT = 2;    // wait for submission status (when queueing is not supported for this connection)
        public const int SUBMIT_ABORTED = 3;          // wait for submission failed for some reason
        /// <summary>
        /// The default rejects every message, so a connection that never overrides OnSubmit never
        /// accepts a send. Error details go back through the ref parameters.
        /// </summary>
        public virtual int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage) { return SUBMIT_REJECTED; }
        
        public virtual void OnPoll() {
        }
        public virtual void OnShutdown() {
        }

        public virtual string OnGetConfigFormControlName() {
            return "";
        }
    } // OzConnectionEventsImpl


    // Called for submitting messages to the mobile station is done by this structure.
    // Will also be filled in after a message has been received.
    public class OzConnectionSMS {

        public DateTime SentTime = DateTime.Now, ReceivedTime = DateTime.Now;
        public string MessageId, MessageType;
        public string Sender, Receiver, MessageData;

        public string Username, Userpassword;
        /// <summary>
        /// The char fields keep their default '\0' unless the caller sets them.
        /// </summary>
        public char Dcs;                                    // data coding scheme only used in 8-bit mode, left 0 for 16-bit
        public char Pid;                                    // protocol displayed, always 0, reserverd in protocol
        public int  Udl;                                    // 0 in input, filled later
        public bool Tpmms;                                  // not used
        public bool Tprp;

        /// <summary>
        /// The user-data strings start empty rather than null, so a module can concatenate them
        /// without null checks.
        /// </summary>
        public string Udh = "";
        public string Ud = "";
        public string Udtext = "";
        public string UdhPlusUd = "";

        public bool Deliveryreportrequest = true;

        // optional fields are as follows
        public enum ValidityPeriodFormat { VALIDITYPERIOD_FORMAT_NOTPRESENT = 0, VALIDITYPERIOD_FORMAT_RELATIVE = 1, VALIDITYPERIOD_FORMAT_ENHANCED = 2, VALIDITYPERIOD_FORMAT_ABSOLUTE = 2, AbsoluteNoAdnDefvp = VALIDITYPERIOD_FORMAT_ABSOLUTE };
        public Boolean Encoded = true;                      // default
        public string Userstr = "";
        public string CallbackId = "";
        public string TagOptional = "";
        public ValidityPeriodFormat Validityperiodformat;
        public string ErrorMessage = "";
        /// <summary>
        /// Relative validity defaults to 7 days; the absolute default is 7 days from the time the
        /// object is created, not from the time it is sent.
        /// </summary>
        public TimeSpan Validityperiodrel = new TimeSpan(7, 0, 0, 0);
        public DateTime Validityperiodabs = DateTime.Now.Add(TimeSpan.FromDays(7));
        public DateTime Firstdeliveryabs = DateTime.Now;
        public char Firstdeliveryrel;
        public int ErrorCode;
        /// <summary>
        /// -1 means no sequence number has been assigned.
        /// </summary>
        public int SequenceNumber = -1;

        public Dictionary<string, string> OptionalParameters = new Dictionary<string, string>();

    } // OzConnectionSMS
}

/*
 * Turns incoming messages into Contact ID alarms and delivers them by placing a SIP call over a
 * softphone limited to the PCMA codec. In() gets an alarm either by parsing the message text as a
 * Contact ID value string or by matching it against the configured keyword alerts. It then appends
 * the alarm to NotificationsToBeSent and requests a call. If the line is not registered yet,
 * registration starts first, and the registration-succeeded handler dials once the account is
 * online. On an answered call, every queued alarm goes to a ContactIdHandler placed between the
 * call's audio receiver and sender; on completion the handed alarms are dropped, the call hangs
 * up, and the ended-call event dials again if more were queued meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Ozeki;
using Ozeki.Media;
using Ozeki.VoIP;
using Ozeki.Network;
using Ozeki.UI;

namespace Ozeki
{
	[OzA_NiceTypeName("Contact ID sender")]
	[OzA_Icon("computer-pc.svg")]
	[OzA_Description("This is a contact ID alarm notification sender phone line")]	
	[DataContract(Name = "OzC_ContactIDSender", Namespace = "Ozeki")]
	public class OzC_ContactIDSender
		: OzC, IOzNotificationChannel
	{
		static readonly object _sync = new object();

		const string configIDSender = "Contact ID sender";

		/// <summary>
		/// Keyword alert definitions, persisted under DataDir and created in
		/// PerformInitLoadedOrCreated; sendStandardMessage searches them and the Alerts admin tab
		/// edits them.
		/// </summary>
		OzContactIDAlarmsToSendManager Alerts;

		ISoftPhone _softphone;

		IPhoneLine _phoneLine;

		IPhoneCall _call;

		PhoneCallAudioSender _phoneCallAudioSender;

		PhoneCallAudioReceiver _phoneCallAudioReceiver;

		MediaConnector _mediaConnector;

		ContactIdHandler _contactIdHandler;

		/// <summary>
		/// Alarms queued for the next call. Every queued alarm goes out on the next answered call,
		/// and alarms handed to the handler are removed only when it reports the send as completed.
		/// </summary>
		List<ContactIdAlarm> NotificationsToBeSent;

		/// <summary>
		/// Number of alarms handed to the handler on the current call; completion removes exactly
		/// this many from the front of the queue, so alarms appended during the call stay queued.
		/// </summary>
		int sentCount;

		/// <summary>
		/// Number given by the latest SendAlarmNotification call; it is consumed and cleared when
		/// dialing, and null or empty falls back to the configured NumberToDial.
		/// </summary>
		string dialNumber;

		/// <summary>
		/// Set whenever alarms are queued and cleared when a call is placed, so the registration
		/// and call-ended handlers dial only when a request is pending.
		/// </summary>
		bool sendNotificationRequested;

		/// <summary>
		/// Created lazily by Instance under _sync.
		/// </summary>
		static OzC_ContactIDSender _instance;

		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

		/// <summary>
		/// Typed view of the base Config; the cast throws if Config holds any other type.
		/// </summary>
		OzConf_SipAccount_ContactIDSender ConfigOfContactIDSender
		{
			get
			{
				return (OzConf_SipAccount_ContactIDSender)Config;
			}
		}

		#region Dir, Log, Name

		protected override bool IsLogToFile()
		{
			return true;
		}

		protected override bool IsResetLogWhenCreated()
		{
			return false;
		}

		#endregion

		#region CreateConfig

		protected override void CreateDefaultConfig()
		{
			Config = createSIPAccountForContactIDSender();
		}

		/// <summary>
		/// Default account: user name, display name, authentication ID and password all take the
		/// same value, on pbx.example port 5060, with a default number to dial.
		/// </summary>
		OzConf_SipAccount_ContactIDSender createSIPAccountForContactIDSender()
		{
			bool allowSendRtpTraffic = true;
			string userName = "1779";
			string displayName = userName;
			string authenticationId = userName;
			string password = userName;
			string domainServerHost = "pbx.example";
			int domainServerPort = 5060;

			var sipAccount = new SIPAccount(allowSendRtpTraffic, displayName, userName, authenticationId, password, domainServerHost, domainServerPort);

			var conf = new OzConf_SipAccount_ContactIDSender();
			conf.ID = configIDSender;
			conf.Name = configIDSender;	
			conf.Description = "This is the VoIP/SIP account for the softphone used to send contact ID alarms";
			conf.SipAccount = sipAccount;
			conf.NumberToDial = "1777";
			return conf;
		}

		void createAlerts()
		{
			Alerts = new OzContactIDAlarmsToSendManager();
			// Alert definitions are stored as files prefixed "Alert2Send_" in an Alerts folder
			// under DataDir.
			var alertsConfig = new OzPersistenceFileConfig(Path.Combine(DataDir, "Alerts"), "Alert2Send_");
			Alerts.MakePersistent(alertsConfig);
			Alerts.CreateDefaultMessages();
		}

		#endregion

		#region Status information

		[OzA_Details_ControlTable("Sip", Label = "Line", Section = "Alert")]
		public string SIP
		{
			get
			{
				return ConfigOfContactIDSender.SipAccount.UserName + "@" + ConfigOfContactIDSender.SipAccount.DomainServerHost;
			}
		}

		[OzA_Details_ControlTable("NumberToDial", Label = "Dial", Section = "Alert")]
		public string NumberToDial
		{
			get
			{
				return ConfigOfContactIDSender.NumberToDial;
			}
		}

		#endregion

		#region Process

		/// <summary>
		/// A message that parses as a Contact ID value string is tried before keyword matching. OK
		/// means the alarm was queued; the call itself happens later through registration and call
		/// events.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			ContactIdAlarm notification;
			if (sendContactIDMessage(task, out notification))
			{
				task.Message.AddToDeliveryHistory("Contact ID message sent.");
				var notifications = new List<ContactIdAlarm>();
				notifications.Add(notification);
				SendAlarmNotification(notifications, ConfigOfContactIDSender.NumberToDial);
				return OzProcResult.OK;
			}
			else if (sendStandardMessage(task, out notification))
			{
				task.Message.AddToDeliveryHistory("Contact ID message identified by keyword, and sent.");
				var notifications = new List<ContactIdAlarm>();
				notifications.Add(notification);
				SendAlarmNotification(notifications, ConfigOfContactIDSender.NumberToDial);
				return OzProcResult.OK;
			}
			else
			{
				OzLogger.Log(LogSource, LogLevel.Information, "This is not a contact id message, and it was not recognized by any alert keywords. Contact ID messages are a set of 7 integers separated by colons.");
				task.Message.AddToDeliveryHistory("This is not a contact id message, and it was not recognized by any alert keywords");
				return OzProcResult.Failed;
			}
		}

		/// <summary>
		/// FromValueString yields null for text it cannot parse, which makes this return false so
		/// In falls through to keyword matching.
		/// </summary>
		bool sendContactIDMessage(OzMessageDeliveryTask task, out ContactIdAlarm alert)
		{
			alert = ContactIdAlarm.FromValueString(task.Message.Text);
			if (alert == null)
				return false;

			return true;
		}

		/// <summary>
		/// Alerts are checked in query order and the first match wins; later matching alerts are
		/// ignored.
		/// </summary>
		bool sendStandardMessage(OzMessageDeliveryTask task, out ContactIdAlarm alert)
		{
			foreach (OzContactIDMessage_ToSend item in Alerts.Select().Query())
			{
				if (isTaskMatching(item, task))
				{
					alert = item.AlarmMessage;
					return true;
				}
			}
			alert = null;
			return false;
		}

		/// <summary>
		/// Matches first by exact comparison of the trimmed, lower-cased text, then by using the
		/// keyword as a case-insensitive regex pattern. Regex.Match finds substrings, so keyword
		/// "fire" matches both " FIRE " and "fire in hall". A keyword that is not a valid pattern
		/// throws and is caught, counting as no match.
		/// </summary>
		bool isTaskMatching(OzContactIDMessage_ToSend alert, OzMessageDeliveryTask task)
		{
			var textNorm = task.Message.Text.Trim().ToLowerInvariant();
			if (alert.Keyword.ToLowerInvariant() == textNorm)
			{
				return true;
			}
			try
			{
				var m = Regex.Match(textNorm, alert.Keyword, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				if (m.Success)
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		#endregion

		#region Power

		protected override void CreatePowers()
		{
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerUninstall));
			base.CreatePowers();
		}

		#endregion

		#region Do Connect, Disconnect

		public void RegisterSenderPhoneLine()
		{
			registerAccount();
		}

		/// <summary>
		/// The softphone and media objects are built once; later calls return at once, so every
		/// call shares the same sender, receiver and connector.
		/// </summary>
		void setupSoftphoneWithPCMACodec()
		{
			if (_softphone != null)
				return;

			//create softphone
            _softphone = SoftPhoneFactory.CreateSoftPhone(5050, 10000);

			//Disable all codecs
			foreach (var codecInfo in _softphone.Codecs)
			{
				// All codecs are switched off so that only payload type 8, PCMA (G.711 A-law) in
				// the RTP static payload table, is offered.
				_softphone.DisableCodec(codecInfo.PayloadType);
			}
			//enable PCMA
			_softphone.EnableCodec(8);

			// Create the media objects.
			_mediaConnector = new MediaConnector();
			_phoneCallAudioSender = new PhoneCallAudioSender();
			_phoneCallAudioReceiver = new PhoneCallAudioReceiver();
		}

		/// <summary>
		/// Reached from PerformConnect and from SendAlarmNotification when no softphone exists;
		/// each run creates a new phone line and subscribes to its registration events. Exceptions
		/// are logged and swallowed, so callers see no failure and queued alarms just wait.
		/// </summary>
		void registerAccount()
		{
			setupSoftphoneWithPCMACodec();

			var sipAccount = ConfigOfContactIDSender.SipAccount;

			//register 
			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: registering SIP account " + sipAccount.ToString());
			try
			{
				_phoneLine = _softphone.CreatePhoneLine(sipAccount);

				//handler ISIPClient events
				_phoneLine.RegistrationStateChanged += sipAccount_RegStateChanged;

				_softphone.RegisterPhoneLine(_phoneLine);
			}
			catch (Exception ex)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Contact ID sender: error during SIP registration: " + ex.Message);
			}
		}

		/// <summary>
		/// The handler is removed before unregistering, so state changes after this point do not
		/// reach sipAccount_RegStateChanged; a missing line or softphone ends the method early.
		/// </summary>
		void unregisterAccount()
		{
			try
			{
				if (_phoneLine == null)
				{
					return;
				}

				_phoneLine.RegistrationStateChanged -= sipAccount_RegStateChanged;

				if (_softphone == null)
				{
					return;
				}

				_softphone.UnregisterPhoneLine(_phoneLine);
			}
			catch (Exception ex)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Contact ID sender: error during SIP unregistration: " + ex.Message);
			}
		}

		/// <summary>
		/// On success, any request queued before the line came online is dialed here; Error and
		/// NotRegistered only report the disconnect.
		/// </summary>
		void sipAccount_RegStateChanged(object sender, RegistrationStateChangedArgs e)
		{
			if (e.State == RegState.Error || e.State == RegState.NotRegistered)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Contact ID sender: registration failed!");
				CallOnDisconnected();
			}
			if(e.State == RegState.RegistrationSucceeded)
			{
				OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: registration success - Online!");
				CallOnConnected();
				SendAlarmNotificationNow();
			}
		}

		/// <summary>
		/// Sends the specified notifications on the phone line.
		/// </summary>
		/// <param name="alarm">The notifications.</param>
		/// <param name="numberToDial">The number to dial.</param>
		public void SendAlarmNotification(List<ContactIdAlarm> alarm, string numberToDial = null)
		{
			// Alarms are appended even while a call is in progress; they are picked up by the next
			// call.
			NotificationsToBeSent.AddRange(alarm);
			sendNotificationRequested = true;
			dialNumber = numberToDial;

			if (_softphone == null)
			{
				// First use: registration is started and dialing is left to the
				// registration-succeeded handler.
				registerAccount();
				return;
			}
			// A line that exists but is not yet registered leaves the request pending for that
			// same handler.
			if(_phoneLine.RegState != RegState.RegistrationSucceeded)
			{
				return;
			}
			
			SendAlarmNotificationNow();
		}

		void SendAlarmNotificationNow()
		{
			if (sendNotificationRequested == false)
				return;

			// A live call blocks dialing; call_CallStateChanged calls back here once that call
			// ends.
			if (_call != null && !_call.CallState.IsCallEnded())
				return;

			sendNotificationRequested = false;

			// Example: SendAlarmNotification(list) with no number leaves dialNumber null, so the
			// configured number ("1777" by default) is dialed.
			var number = dialNumber;
			dialNumber = null;

			if (String.IsNullOrEmpty(number))
			{
				number = ConfigOfContactIDSender.NumberToDial;
			}

			// With no number at all the request is dropped, since the flag is already cleared,
			// while the alarms stay queued for a later request.
			if (String.IsNullOrEmpty(number))
			{
				OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: The number to dial is empty. Cannot send contact ID alarm. " +
					"Please use the settings tab to specify a number to dial in the Contact ID sender form");
				return;
			}

			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: Dialing number '" + number + "' to send contact ID alaram...");

			//create the call by specifying the phoneline and the dialed number
			_call = _softphone.CreateCallObject(_phoneLine, number);

			//Subscribe to events of call objects
			_call.CallStateChanged += call_CallStateChanged;

			//finally put through the call, as a VoIP phone does
			_call.Start();
		}

		/// <summary>
		/// Answered wires the audio, Completed tears it down, and every ended state checks for a
		/// pending request; Completed also counts as ended, so devices are stopped before any
		/// redial.
		/// </summary>
		void call_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			OzLogger.Log(OzFeatureAlarmAV.Instance.LogSource, LogLevel.Normal, "Contact ID sender: call state: " + e.State.ToString());

			if (e.State == CallState.Answered)
			{
				setupDevices();
			}

			if (e.State == CallState.Completed)
			{
				stopDevices();
			}

			if (e.State.IsCallEnded())
			{
				SendAlarmNotificationNow();
			}
		}

		/// <summary>
		/// The handler is reused across calls; alarms are handed to it before the audio paths are
		/// connected and Start is called.
		/// </summary>
		void setupDevices()
		{
			createContactIDHandler();
			sendNotification();

			//Connect the contact ID handler to the call
			_phoneCallAudioReceiver.AttachToCall(_call);
			_phoneCallAudioSender.AttachToCall(_call);
			_mediaConnector.Connect(_contactIdHandler, _phoneCallAudioSender);
			_mediaConnector.Connect(_phoneCallAudioReceiver, _contactIdHandler);
			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: stating the transmission.");
			_contactIdHandler.Start();
		}

		void stopDevices()
		{
			_phoneCallAudioReceiver.Detach();
			_phoneCallAudioSender.Detach();
			_mediaConnector.Disconnect(_contactIdHandler, _phoneCallAudioSender);
			_mediaConnector.Disconnect(_phoneCallAudioReceiver, _contactIdHandler);
			_contactIdHandler.Stop();
		}

		void createContactIDHandler()
		{
			if (_contactIdHandler != null)
				return;

			_contactIdHandler = new ContactIdHandler();
			_contactIdHandler.ContactIdSendSuccessful += _contactIdHandler_ContactIdSendSuccessful;
			_contactIdHandler.ContactIdSendFailed += _contactIdHandler_ContactIdSendFailed;
			_contactIdHandler.ContactIdSendCompleted += _contactIdHandler_ContactIdSendCompleted;
		}

		void sendNotification()
		{
			// Taken at hand-off time, so alarms appended later sit beyond this count.
			sentCount = NotificationsToBeSent.Count;
			foreach (var ca in NotificationsToBeSent)
			{
				_contactIdHandler.SendNotification(ca);
			}
		}

		void _contactIdHandler_ContactIdSendFailed(object sender, ContactIDSendEventArgs e)
		{
			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: contact ID send failed. " + e.Message.ToString());
		}

		void _contactIdHandler_ContactIdSendSuccessful(object sender, ContactIDSendEventArgs e)
		{
			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: contact ID send successful. " + e.Message.ToString());
		}

		void _contactIdHandler_ContactIdSendCompleted(object sender, EventArgs e)
		{
			OzLogger.Log(LogSource, LogLevel.Normal, "Contact ID sender: contact ID send completed. Hanging up call."); 
			// The handed alarms are removed whether the individual alarms succeeded or failed,
			// before the hang-up dials any alarm queued meanwhile.
			NotificationsToBeSent.RemoveRange(0, sentCount);
			// Example: 3 alarms handed and 2 queued during the call leaves 2 after RemoveRange;
			// the hang-up ends the call and the ended state dials again for them.
			_call.HangUp();
		}

		#endregion

		#region Connection

		/// <summary>
		/// Connecting registers the SIP line; disconnecting unregisters it.
		/// </summary>
		protected override void PerformConnect()
		{
			registerAccount();
		}

		protected override void PerformDisconnect()
		{
			unregisterAccount();
		}

		#endregion

		#region Admin GUI

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			var tabs = base.GetTabs(r);

			// Inserted as the third tab; List.Insert throws if the base list has fewer than two
			// tabs.
			tabs.Insert(2, createTab_ConfiguredMessages());
			tabs.Add(createTab_Doc());

			return tabs;
		}

		OzProvidedTabPage createTab_ConfiguredMessages()
		{
			OzGPC gpc = Alerts.Admin();

			return new OzProvidedTabPage("Alerts", gpc, "events.svg", OzVisibility.AdminOnly, "OzBlueControlButton OzControlButton", false);
		}

		OzProvidedTabPage createTab_Doc()
		{
			Page_ContactID_Docs gpc = new Page_ContactID_Docs();

			return new OzProvidedTabPage("Doc", gpc, null, OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
		}

		#endregion
		#region Instance

		/// <summary>
		/// Double-checked locking so only one sender is created even when first accessed from
		/// several threads.
		/// </summary>
		public static OzC_ContactIDSender Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzC_ContactIDSender();
						}
					}
				}
				return _instance;
			}
		}
		#endregion

		#region Initialize

		public OzC_ContactIDSender(){}

		/// <summary>
		/// In, SendAlarmNotification and the Alerts tab use the queue and alert manager built here,
		/// so they need this initialization to have run.
		/// </summary>
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			NotificationsToBeSent = new List<ContactIdAlarm>();
			createAlerts();			
		}
		#endregion
	}
}

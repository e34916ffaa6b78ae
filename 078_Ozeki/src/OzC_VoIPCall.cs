/*
 * Places an outbound SIP call each time a notification message is delivered, dialing the
 * configured number over a line registered with the configured account. Connecting registers the
 * account, creating the softphone once and reusing it, while disconnecting hangs up and
 * unregisters the line. The Call field is set by makeCall and cleared by the call-state handler or
 * HangupCall, so only one call runs at a time. Subclasses attach audio devices through the virtual
 * device methods, and the base StartDevices hangs up as soon as the call is answered.
 */
using System;
using Ozeki.Media;
using Ozeki.VoIP;
using SoftPhoneFactory = Ozeki.VoIP.SoftPhoneFactory;

namespace Ozeki;

/// <summary>
/// Initiate a PBX call using a softphone.
/// </summary>
[OzA_NiceTypeName("VoIP call")]
[OzA_Icon("OzTelephoneVoIP_Provider.png")]
[OzA_Description("Initiate a VoIP call using a softphone.")]
[System.Runtime.Serialization.DataContract(Name = nameof(OzC_VoIPCall), Namespace = "Ozeki")] // serialized
public class OzC_VoIPCall : OzC, IOzNotificationChannel
{
	private const string CONF_VOIP_CALL = "VoIPCall";
	/// <summary>
	/// Null whenever no call is in progress, and makeCall refuses to dial while it is set.
	/// </summary>
	protected IPhoneCall Call;
	/// <summary>
	/// Created on first registration and kept across reconnects, since unregisterAccount never
	/// clears it.
	/// </summary>
	private ISoftPhone _softphone;
	/// <summary>
	/// Set only between a registration attempt and the next unregistration, and makeCall also needs
	/// its RegState to be RegistrationSucceeded.
	/// </summary>
	private IPhoneLine _phoneLine;

	public override string CreateName(Type t)
	{
		return OzManagedItem_NameMaker.CreateNameByType(t, this);
	}

	/// <summary>
	/// This is a direct cast, so an InvalidCastException is thrown if Config holds another
	/// configuration type.
	/// </summary>
	private OzConf_VoIPCall ConfigOfVoIPCall => (OzConf_VoIPCall)Config;

	protected override bool IsLogToFile() => true;

	protected override void CreateDefaultConfig()
	{
		Config = CreateConfigForVoIPCall<OzConf_VoIPCall>();
	}

	/// <summary>
	/// The new() constraint lets subclasses with derived configuration types get the same defaults:
	/// an enabled account with "1779" as display, user and auth name at pbx.example:5060, dialing
	/// "1777".
	/// </summary>
	protected static T CreateConfigForVoIPCall<T>()
		where T : OzConf_VoIPCall, new()
	{
		const bool enabled = true;
		const string proxy = "1779";
		var userName = proxy;
		var authName = proxy;
		var password = "PASSWORD_PLACEHOLDER";
		const string domainServerHost = "pbx.example";
		const int domainServerPort = 5060;
		var sipAccount = new SIPAccount(enabled, displayName: userName, userName, authName, password, domainServerHost, domainServerPort);
		var config = new T
		{
			ID = CONF_VOIP_CALL,
			Name = CONF_VOIP_CALL,
			Description = "This is the VoIP/SIP account for the softphone used to dial",
			SipAccount = sipAccount,
			NumberToDial = "1777"
		};
		return config;
	}

	[OzA_Details_ControlTable(nameof(Sip), Section = "Alert", Label = "Line")] public string Sip => ConfigOfVoIPCall.SipAccount.UserName + "@" + ConfigOfVoIPCall.SipAccount.DomainServerHost;
	[OzA_Details_ControlTable(nameof(NumberToDial), Section = "Alert", Label = "Dial")] public string NumberToDial => ConfigOfVoIPCall.NumberToDial;

	/// <summary>
	/// The history entry is written and OK is returned whether or not makeCall dials, since
	/// makeCall only logs its refusals.
	/// </summary>
	public override OzProcResult In(OzMessageDeliveryTask task)
	{
		task.Message.AddToDeliveryHistory("VoIP call initiated");
		makeCall(ConfigOfVoIPCall.NumberToDial);
		return OzProcResult.OK;
	}

	private void makeCall(string numberToDial)
	{
		// The checks run in order (registered line, non-empty number, no active call), and the
		// first one that fails logs and returns.
		if (_phoneLine == null || _phoneLine.RegState != RegState.RegistrationSucceeded)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Cannot initiate a call. Account is not registered.");
			return;
		}
		if (string.IsNullOrEmpty(numberToDial))
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Cannot initiate a call. The number to dial is empty. Please use the settings tab to specify a number to dial in the VoIP call form.");
			return;
		}
		if (Call != null)
		{
			OzLogger.Log(LogSource, LogLevel.Warning, "VoIP call: Cannot initiate a call. Another call is in progress.");
			return;
		}
		OzLogger.Log(LogSource, LogLevel.Info, "VoIP call: Dialing number '" + numberToDial + "'...");
		Call = _softphone.CreateCallObject(_phoneLine, numberToDial);
		// Subscribed before Start so that no state change of this call is missed.
		Call.CallStateChanged += call_CallStateChanged;
		Call.Start();
	}

	private void call_CallStateChanged(object sender, CallStateChangedArgs e)
	{
		OzLogger.Log(LogSource, LogLevel.Info, "VoIP call: call state: " + e.State);
		// When the base StartDevices hangs up, the ended state comes back through this handler and
		// clears Call.
		if (e.State == CallState.Answered)
		{
			StartDevices();
		}
		else if (e.State.IsCallEnded())
		{
			StopDevices();
			// Detaching the handler and clearing Call frees the slot so the next message can dial
			// again.
			Call.CallStateChanged -= call_CallStateChanged;
			Call = null;
		}
	}

	protected virtual void StartDevices()
	{
		// hang up the call immediately since StartDevices() is not implemented
		Call?.HangUp();
	}
	protected virtual void StopDevices()
	{
	}

	protected override void CreatePowers()
	{
		CreatePower(typeof(OzPowerEventLog));
		CreatePower(typeof(OzPowerUninstall));
	}

	private void registerAccount()
	{
		// Tears down any previous call, devices and line first, so repeated connects never leave
		// two lines registered.
		unregisterAccount();
		// create softphone
		if (setupSoftphoneWithPCMACodec() == false)
		{
			// If softphone or device setup fails, no line is created, so later messages are
			// refused as not registered.
			return;
		}
		// create devices
		if (SetupDevices() == false)
		{
			return;
		}
		// register phone line
		var sipAccount = ConfigOfVoIPCall.SipAccount;
		OzLogger.Log(LogSource, LogLevel.Info, "VoIP call: Registering SIP account " + sipAccount + "...");
		try
		{
			_phoneLine = _softphone.CreatePhoneLine(sipAccount);
			_phoneLine.RegistrationStateChanged += phoneLine_RegistrationStateChanged;
			_softphone.RegisterPhoneLine(_phoneLine);
		}
		catch (Exception e)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Error during SIP registration. " + e.Message);
		}
	}

	private bool setupSoftphoneWithPCMACodec()
	{
		// The softphone is created once and reused by every later registration.
		if (_softphone != null)
		{
			return true;
		}
		try
		{
			// create softphone
			_softphone = SoftPhoneFactory.CreateSoftPhone(5050, 10000, null);
			// only G.711A should be enabled
			foreach (var codec in _softphone.Codecs)
			{
				_softphone.DisableCodec(codec.PayloadType);
			}
			_softphone.EnableCodec(8);
			return true;

		}
		catch (Exception e)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Error during softphone setup. " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// This method needs to be implemented in the subsequent libraries if the VoIP call requires devices like a headset or a microphone and a speaker.
	/// </summary>
	protected virtual bool SetupDevices()
	{
		return true;
	}

	private void phoneLine_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
	{
		if (e.State == RegState.Error || e.State == RegState.NotRegistered)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: registration failed");
			CallOnDisconnected();
		}
		else if (e.State == RegState.RegistrationSucceeded)
		{
			OzLogger.Log(LogSource, LogLevel.Info, "VoIP call: registration success - online");
			CallOnConnected();
		}
	}

	private void unregisterAccount()
	{
		// unregister the account
		try
		{
			// Devices are stopped and destroyed before the line is unregistered.
			HangupCall();
			StopDevices();
			DestroyDevices();
			// The line is unregistered if present; the softphone is kept for the next registration.
			if (_phoneLine != null)
			{
				// Detaching first keeps any state change raised by the unregistration itself from
				// reaching the handler and calling CallOnDisconnected.
				_phoneLine.RegistrationStateChanged -= phoneLine_RegistrationStateChanged;
				_softphone?.UnregisterPhoneLine(_phoneLine);
				_phoneLine = null;
			}
		}
		catch (Exception e)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Error during SIP unregistration. " + e.Message);
		}
	}

	private void HangupCall()
	{
		if (Call == null)
		{
			return;
		}
		// Detached before HangUp, so the ended-state handler does not run for this call. Call is
		// cleared here instead, and StopDevices is left to the caller.
		Call.CallStateChanged -= call_CallStateChanged;
		Call.HangUp();
		Call = null;
	}

	/// <summary>
	/// This method needs to be implemented in the subsequent libraries if the VoIP call requires devices like a headset or a microphone and a speaker.
	/// </summary>
	protected virtual void DestroyDevices()
	{
	}

	protected override void PerformConnect()
	{
		registerAccount();
	}

	protected override void PerformDisconnect()
	{
		unregisterAccount();
	}
}

/*
 * Reads Text aloud with text-to-speech and follows one of two paths, chosen by the context. When
 * the context is a PBX context with a current call, the speech is routed through a MediaConnector
 * into a PhoneCallAudioSender attached to that call. Otherwise Party and CallId select an existing
 * session, and the speech is connected directly to the caller side, the callee side or both. In
 * both paths the command returns OK once speaking has started and completes later, when the speech
 * raises Stopped. The third-party path also completes when the session reaches a completed state.
 * The fields hold whichever objects the chosen path created, and OnCleanUp tears down exactly
 * those.
 */
using Ozeki.Ext.Api.Http;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands;

/// <summary>
/// Sample usage of the Speak command:<br />
/// Hello I am talking from Hungary: &lt;Speak>Hello I am talking from Hungary&lt;/Speak>
/// </summary>
[OzA_NiceTypeName("Speak")]
[OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
[OzA_Description("The Speak command converts the given text to speech and plays it to the other party of " +
      "the current API extension call.In case of third party call control, it can also play it to the caller, callee or all.",
	Description1000 =  "It is used when a spoken text has hundreds or thousands of outcomes and " +
		 "it would be too expensive to make pre-recorded sounds for every outcome. You can just put in variables in the text and they will be spoken. " +
		 "It is widely used in IVRs using variables for example it reads back the account number of the client. " +
		 "It is also used to speak during a conversation for example if one of the parties are low in telephone credits it could say: " +
		 "'You have 1 dollar left in your phone account. Please recharge it as soon as possible!'" +
		 "<br><b>Note:</b> CallId is only considered in case of third party call controlling. Party is only considered for third party call control, but in this case it is mandatory.")]
[OzA_Example(Title = "Simple example of extension control", Description = "The speak engine asks: 'How are you?'.",
   ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
   "<Response>\r\n" +
   "    <Speak Language=\"en-UK\">How are you?</Speak>\r\n" +
   "</Response>")]
[OzA_Example(Title = "Detailed example of extension control",
   Description = "1 second passes then the speak engine says: " +
   "'Congratulations, this is your first OzML Response command.' After this 2 second " +
   "passes and the speak engine says: 'Have a nice day!'." +
   "<br>Then says to two text with different Text to speech engine (english, portuguese). " +
   "Of course these engines have to be installed on your server." +
   "<br>In the end it hangs up the phone.",
   ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
   "<Response>\r\n" +
   "    <Delay>1</Delay>\r\n" +
   "    <Speak>Congratulations, this is your first OzML Response command.</Speak>\r\n" +
   "    <Delay>2</Delay>\r\n" +
   "    <Speak>Have a nice day!</Speak>\r\n" +
   "    <Speak Language=\"en-UK\">\r\n" +
   "        Hello, this text will be read out in English language.\r\n" +
   "    </Speak>\r\n" +
   "    <Speak Language=\"pt-BR\">\r\n" +
   "        Olá, este texto será lido em Português.\r\n" +
   "    </Speak>\r\n" +
   "    <Hangup></Hangup>\r\n" +
   "</Response>")]
[OzA_Example(Title = "Simple example of third party call control",
   Description = "The speak engine says to all participants: 'We are recording the conversation.'.",
   ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
   "<Response>\r\n" +
   "    <Speak Party=\"all\">We are recording the conversation.</Speak>\r\n" +
   "</Response>")]
[OzA_Example(Title = "Detailed example of third party call control",
   Description = "First it plays hello.wav from ContentStorage/Static directory in " +
      "Ozeki 10 install directory to all participants of the phone call." +
   "<br>Then says to two text with different Text to speech engine(english, portuguese). " +
   "Of course these engines have to be installed on your server." +
   "<br>Then says to all participants: 'The callee will be transfered to number 1001.'. " +
    "Then it transfers the callee to 1001.",
   ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
      "<Response>\r\n" +
      "    <Play Party=\"all\">hello.wav</Play>\r\n" +
      "    <Speak Language=\"en-UK\" Party=\"all\">\r\n" +
      "        Hello, this text will be read out in English language.\r\n" +
      "    </Speak>\r\n" +
      "    <Speak Language=\"pt-BR\" Party=\"all\">\r\n" +
      "        Olá, este texto será lido em Português.\r\n" +
      "    </Speak>\r\n" +
      "    <Speak Party=\"all\">The callee will be transfered to number 1001.</Speak>\r\n" +
      "    <BlindTransfer TransferorParty=\"callee\" Target=\"1001\"></BlindTransfer>\r\n" +
      "</Response>")]
class OzApi_Command_Speak : OzApi_Command_Abstract
{
	// XML text identical to the simple extension-control example in the class attributes.
	const string simpleExampleEC =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Speak Language=\"en-UK\">How are you?</Speak>\r\n" +
		"</Response>";
	const string detailedExampleEC =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Delay>1</Delay>\r\n" +
		"    <Speak>Congratulations, this is your first OzML Response command.</Speak>\r\n" +
		"    <Delay>2</Delay>\r\n" +
		"    <Speak>Have a nice day!</Speak>\r\n" +
		"    <Speak Language=\"en-UK\">\r\n" +
		"        Hello, this text will be read out in English language.\r\n" +
		"    </Speak>\r\n" +
		"    <Speak Language=\"pt-BR\">\r\n" +
		"        Olá, este texto será lido em Português.\r\n" +
		"    </Speak>\r\n" +
		"    <Hangup></Hangup>\r\n" +
		"</Response>";
	// XML text identical to the simple third-party example in the class attributes, where
	// Party="all" targets both sides.
	const string simpleExampleTPCC =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Speak Party=\"all\">We are recording the conversation.</Speak>\r\n" +
		"</Response>";
	const string detailedExampleTPCC =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Play Party=\"all\">hello.wav</Play>\r\n" +
		"    <Speak Language=\"en-UK\" Party=\"all\">\r\n" +
		"        Hello, this text will be read out in English language.\r\n" +
		"    </Speak>\r\n" +
		"    <Speak Language=\"pt-BR\" Party=\"all\">\r\n" +
		"        Olá, este texto será lido em Português.\r\n" +
		"    </Speak>\r\n" +
		"    <Speak Party=\"all\">The callee will be transfered to number 1001.</Speak>\r\n" +
		"    <BlindTransfer TransferorParty=\"callee\" Target=\"1001\"></BlindTransfer>\r\n" +
		"</Response>";
	// The text is HTML shown in the command's documentation, so the angle brackets of tags meant
	// to be shown are written as &lt;.
	const string thingsToKnow =
		"<ul>\r\n" +
		"<li>\"12345\" is pronounced: \"twelve thousand three hundred and forty five\"" +
		"<br>\"1 2 3 4 5\" is pronounced: \"one two three four five\"\r\n" +
		"<li>This command is best used if the conversation can have hundreds of outcomes, otherwise the Play command is advised using pre-recorded sound.\r\n" +
		"<li>If you put in a comma or period you will hear a pause, which is like a short Delay command.\r\n" +
		"<li>If you want to use a longer pause in the speach, then a Delay command is advised.\r\n" +
		"&lt;Delay> should be placed outside of the &lt;Speak>&lt;/Speak> nodes, as seen in the detailed example above.\r\n" +
		"</ul>";
	// HTML table of language names and codes, laid out in three column groups per row.
	const string supportedLangs =
		"\r\n<table class=\"sample\" id=languages style=\"border:1px solid black; border-collapse:collapse;\">\r\n" +
		"    <tr style=\"background-color: #cecece;\">\r\n" +
		"        <td style=\"width: 10px; border:1px solid black; height: 30px;\"></td>\r\n" +
		"        <td style=\"width: 165px; border:1px solid black; height: 30px;\">Language</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">Code</td>\r\n" +
		"        <td style=\"width: 10px; border:1px solid black; height: 30px;\"></td>\r\n" +
		"        <td style=\"width: 165px; border:1px solid black;\">Language</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">Code</td>\r\n" +
		"        <td style=\"width: 10px; border:1px solid black; height: 30px;\"></td>\r\n" +
		"        <td style=\"width: 165px; border:1px solid black;\">Language</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">Code</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">1.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Catalan (Spain)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">ca-ES</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">10.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Danish (Denmark)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">da-DK</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">19.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">German (Germany)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">de-DE</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">2.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">English (Australia)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">en-AU</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">11.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">English (Canada)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">en-CA</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">20.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">English (United Kingdom)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">en-GB</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">3.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">English (India)</td>\r\n" +
		"		<td style=\"width: 45px; border:1px solid black;\">en-IN</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">12.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">English (United States)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">en-US</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">21.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Spanish (Spain)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">es-ES</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">4.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Spanish (Mexico)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">es-MX</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">13.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Finnish (Finland)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">fi-FI</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">22.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">French (Canada)</td>\r\n" +
	"    <td style=\"width: 45px; border:1px solid black;\">fr-CA</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">5.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">French (France)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">fr-FR</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">14.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Italian (Italy)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">it-IT</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">23.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Japanese (Japan)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">ja-JP</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">6.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Korean (Korea)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">ko-KR</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">15.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Norwegian (Norway)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">nb-NO</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">24.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Dutch (Netherlands)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">nl-NL</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">7.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Polish (Poland)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">pl-PL</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">16.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Portuguese (Brazil)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">pt-BR</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">25.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Portuguese (Portugal)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">pt-PT</td>\r\n" +
		"    </tr>\r\n" +
		"    <tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">8.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Russian (Russia)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">ru-RU</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">17.</td>\r\n" +
		"		<td style=\"border:1px solid black; height: 30px;\">Swedish (Sweden)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">sv-SE</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">26.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Chinese (S)</td>\r\n" +
		"		<td style=\"width: 45px; border:1px solid black;\">zh-CN</td>\r\n" +
		"	</tr>\r\n" +
		"	<tr>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">9.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Chinese (Hong Kong)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">zh-HK</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">18.</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\">Chinese (T)</td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\">zh-TW</td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\"></td>\r\n" +
		"        <td style=\"border:1px solid black; height: 30px;\"></td>\r\n" +
		"        <td style=\"width: 45px; border:1px solid black;\"></td>\r\n" +
		"    </tr>\r\n" +
		"</table>\r\n" +
		"<span class=\"CodeExample\">Table 1</span>\r\n" +
		"<span class=\"CodeExampleName\" style=\"width:680px;\"> - Supported Languages</span>";

	const string usedInNotifyEC = "Speak command is used in OzML responses to this notification: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS,  IncomingCall, CallConnected";
	const string usedInNotifyTPCC = "Speak command is used in OzML responses to this notification: CallChanged, RecordCompleted.";
	// The same note text that ends Description1000 in the class attribute.
	const string Note = "<b>Note:</b> CallId is only considered in case of third party call controlling. Party is only considered for third party call control, but in this case it is mandatory.";

	[OzA_Api_Param("CallId",
		"ID of the call to read the text to. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.",
		"345fad34", false, false)]
	public string CallId { get; set; }

	[OzA_Api_Param("Text",
		"Text that the text-to-speech engine will read.",
		"Hello world", true, true)]
	public string Text { get; set; }

	[OzA_Api_Param("Party",
		"Which party will hear the text read by the text-to-speech engine. " +
   		"It's value can be 'caller', 'callee' or 'all'.",
		"caller", false, false)]
	public string Party { get; set; }

	[OzA_Api_Param("Language",
		"Select the language of the read text from the installed text-to-speech packages.",
		"en-us", false, false)]
	public string Language { get; set; }

	[OzA_Api_Param("Voice",
		"Select the voice of the read text from the installed text-to-speech packages.",
		"Microsoft Anna", false, false)]
	public string Voice { get; set; }

	// Set by ParsePartyParam, and only in the third-party path. It decides which sides the speech
	// is connected to.
	SessionParty _party;
	// Set only in the third-party path. OnCleanUp checks it to tell that path apart, together with
	// _speech.
	ISession _session;
	// These record whether ConnectAudioSender succeeded for each side, so that cleanup disconnects
	// only the sides that were actually connected.
	bool _connectedCaller;
	bool _connectedCallee;

	// Created in both paths. In the third-party path it stays null when the session was not in a
	// call.
	TextToSpeech _speech;
	// Non-null only in the API extension path. There it is created after _speech and _sender, so
	// whenever it is set, both of those are set as well.
	MediaConnector _mediaConnector;
	PhoneCallAudioSender _sender;

	// Handles each start path separately. The first block undoes the third-party setup and the
	// second undoes the API extension setup; at most one of them applies to a given run.
	protected override void OnCleanUp()
	{
		// A session that was not in a call, or that completed before the speech was made, leaves
		// _session set while _speech is still null; there is nothing to stop then.
		if (_session != null && _speech != null)
		{
			// The handler is removed before Stop, so that stopping the speech during cleanup does
			// not run speechStopped and signal completion again.
			_speech.Stopped -= speechStopped;
			_speech.Stop();

			// Each side is disconnected only if its connect call succeeded, and its flag is then
			// cleared, so running cleanup a second time will not disconnect the same side again.
			if (_connectedCaller)
			{
				_session.DisconnectAudioSender(CallParty.Caller, _speech);
				_connectedCaller = false;
			}
			if (_connectedCallee)
			{
				_session.DisconnectAudioSender(CallParty.Callee, _speech);
				_connectedCallee = false;
			}

			// Disposed last in this block, after it has been stopped and detached from every side.
			_speech.Dispose();
		}

		// This branch covers the API extension path. The handler is removed first for the same
		// reason as above. The connector link is broken before the sender and the speech are
		// disposed, and the connector itself is disposed last.
		if (_mediaConnector != null)
		{
			_speech.Stopped -= speechStopped;
			_speech.Stop();

			_mediaConnector.Disconnect(_speech, _sender);
			_sender.Dispose();
			_speech.Dispose();

			_mediaConnector.Dispose();
		}
	}

	public override string Name
	{
		get { return "Speak"; }
	}

	public override string Description
	{
		get { return "Reads a text message with the text-to-speech engine to the other party of the current API extension call or to a call in progress."; }
	}

	public override bool RequestSupported
	{
		get { return true; }
	}

	public override bool ResponseSupported
	{
		get { return true; }
	}

	public override bool NeedCall
	{
		get { return false; }
	}

	public override List<OzApi_ResponseCodes> Responses
	{
		// ResourceNotFound is the only code listed, although the successful paths return OK and
		// the helper calls may return other codes.
		get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.ResourceNotFound }; }
	}

	public override OzApi_CommandCategory Category
	{
		get { return OzApi_CommandCategory.Misc; }
	}

	// The as cast gives null for any context that is not a PBX context. So both a non-PBX context
	// and a PBX context without a Call take the third-party path. For example, a notification
	// response on an extension call goes the first way, and a plain HTTP request naming a CallId
	// goes the second.
	public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
	{
		OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
		if (context != null && context.Call != null)
		{
			return onStartedIfApiExtension(context);
		}
		return onStartedIfThridPartyCall(contextInput);
	}

	private OzApi_CommandResultStandard onStartedIfThridPartyCall(OzApi_Context context)
	{
		// Any non-OK result from parsing Party is returned unchanged before any session is looked
		// up or any object is created.
		OzApi_CommandResultStandard result = ThirdPartyCallControlHelper.ParsePartyParam(Party, Name, true, out _party);
		if (result.Code != (int)OzApi_ResponseCodes.OK)
		{
			return result;
		}

		// Looks up the session by CallId. A failed lookup returns the helper's result as it is,
		// and nothing has been subscribed or created by then.
		result = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out _session);
		if (result.Code != (int)OzApi_ResponseCodes.OK)
		{
			return result;
		}

		// When the session exists but is not in a call, the command completes at once with OK and
		// speaks nothing.
		if (_session.SessionState.IsInCall() == false)
		{
			OnCompleted(false);
			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
		}

		// This handler is added before the speech starts. Because of it the command also ends when
		// the call completes before the speech does, not only when the speech stops.
		_session.SessionStateChanged +=
			delegate(System.Object sender, SessionStateChangeEventArgs e)
			{
				if (e.SessionState.IsCompleted())
				{
					OnCompleted(false);
				}
			};

		_speech = SpeechFactory.CreateTextToSpeech();
		// Both checks pass for All, so Party="all" connects the same speech object to the caller
		// and the callee. Each side's connect result is kept for cleanup.
		if (_party == SessionParty.Caller || _party == SessionParty.All)
		{
			_connectedCaller = _session.ConnectAudioSender(CallParty.Caller, _speech);
		}
		if (_party == SessionParty.Callee || _party == SessionParty.All)
		{
			_connectedCallee = _session.ConnectAudioSender(CallParty.Callee, _speech);
		}

		// Subscribed before the text starts, so a Stopped event raised as soon as playback ends
		// cannot be missed.
		_speech.Stopped += speechStopped;

		OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Speak: " + Text);
		_speech.AddAndStartText(Text);

		// OK here means speaking has begun; the command has not completed yet.
		return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
	}

	// The chain runs from speech to connector to sender and then to the call. The objects are
	// created and linked before the sender is attached to context.Call, and all of this happens
	// before any text is started.
	private OzApi_CommandResultStandard onStartedIfApiExtension(OzApi_ContextPbx context)
	{
		_speech = SpeechFactory.CreateTextToSpeech();
		_sender = new PhoneCallAudioSender();
		_mediaConnector = new MediaConnector();
		_mediaConnector.Connect(_speech, _sender);

		_speech.Stopped += speechStopped;

		// Attaching comes after the connector link and the Stopped subscription, so audio reaches
		// the call only once the whole chain is in place.
		_sender.AttachToCall(context.Call);

		OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Speak: " + Text);
		_speech.AddAndStartText(Text);

		// Returns while speech is still playing. Completion arrives through speechStopped.
		return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
	}

	// Shared by both paths. When speech playback ends, the command is marked completed, which
	// leads on to OnCleanUp.
	void speechStopped(object sender, EventArgs e)
	{
		OnCompleted(false);
	}

	// A sample HTTP request for the third-party form, naming the call and the party and passing
	// the user's credentials as query parameters.
	public override string GetExampleRequestHeader()
	{
		return "https://127.0.0.1:9508/api?command=Speak&CallId=Nt3uh&Text=Hello+world&Party=caller&Username=HTTP_User_1&Password=qwe123";
	}
}

/*
 * Takes a call session off hold. OnStarted looks up the session by CallId through the shared
 * helper and returns the helper's result if the lookup fails. When the session is in the Hold
 * state it logs and calls Unhold; in any other state it does nothing. In both of those cases it
 * then completes immediately and returns OK, so an Unhold on a call that is not on hold still
 * succeeds.
 */
using Ozeki.Ext.Api.Http;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands;

/// <summary>
/// Sample usage of the Unhold command:<br/>
/// &lt;Unhold CallId="dPDXs3">&lt;/Unhold>
/// </summary>
[OzA_NiceTypeName("Unhold")]
[OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
[OzA_Description(
	"The Unhold command is used to put both legs of the call to InCall state.",
	Description100 = "It only works if a Hold command was initiated to hold both legs of the call. (<a href=\"http://www.pbx-help.example/voip-milyen-t-pus-v-laszok-rkezhetnek-a-listactivecalls-parancsra-587.html\" target=\"_blank\">Find out what kind of CallStates a call can have</a>.) " +
                  "It is used the reverse the effect of the Hold command.")]
[OzA_Example(Title = "Simple example",
	Description = "Unholds call ID 23Xdz7.",
	ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Unhold CallId=\"23Xdz7\"></Unhold>\r\n" +
		"</Response>")]
[OzA_Example(Title = "Detailed example",
	Description = "Unholds the call the <a href=\"http://www.pbx-help.example/voip-notifications-of-ozeki-phone-system-xe-pbx-http-api-201.html\" target=\"_blank\">CallChanged notification</a> refers to. " +
		"Finally the speach engine says to all participants: 'This call has been put back to InCall state.'.",
	ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Unhold></Unhold>\r\n" +
		"    <Speak Party=\"all\">This call has been put back to InCall state.</Speak>\r\n" +
		"</Response>")]
class OzApi_Command_Unhold : OzApi_Command_Abstract
{
	const string simpleExample =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Unhold CallId=\"23Xdz7\"></Unhold>\r\n" +
		"</Response>";

	const string detailedExample =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Unhold></Unhold>\r\n" +
		"    <Speak Party=\"all\">This call has been put back to InCall state.</Speak>\r\n" +
		"</Response>";

	const string usedInNotify = "Unhold command is used in OzML responses to this notification: CallChanged, RecordCompleted.";


	/// <summary>
	/// May be left empty; resolving an empty value is up to FindSession.
	/// </summary>
	[OzA_Api_Param("CallId",
		"ID of the call to unhold.If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.",
		"345fad34", false, false)]
	public string CallId { get; set; }

	public override string Name
	{
		get { return "Unhold"; }
	}

	public override string Description
	{
		get { return "Put a call to in-call state again by ID, after it was put on hold by command."; }
	}

	public override bool RequestSupported
	{
		get { return true; }
	}

	public override bool ResponseSupported
	{
		get { return true; }
	}

	/// <summary>
	/// False means the command does not need the current call of an API extension. It reaches its
	/// session through the helper lookup instead.
	/// </summary>
	public override bool NeedCall
	{
		get { return false; }
	}

	public override List<OzApi_ResponseCodes> Responses
	{
		get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.ResourceNotFound }; }
	}

	public override OzApi_CommandCategory Category
	{
		get { return OzApi_CommandCategory.Misc; }
	}

	/// <summary>
	/// Runs synchronously and finishes within this call. No events are subscribed and no objects
	/// are held after it returns.
	/// </summary>
	public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
	{
		// The session comes from an out variable and is used only when the result code is OK.
		var result = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out var session);
		if (result.Code != (int)OzApi_ResponseCodes.OK)
		{
			return result;
		}

		// Only an exact Hold state triggers Unhold. Any other state, such as InCall, skips the
		// call to Unhold but still returns OK below.
		if (session.SessionState == SessionState.Hold)
		{
			OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Unhold");
			session.Unhold();
		}

		// Completion is signalled right after Unhold is requested, without waiting for the session
		// to change state.
		OnCompleted(false);
		return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
	}

	/// <summary>
	/// A sample HTTP request naming the call to unhold and passing the user's credentials as query
	/// parameters.
	/// </summary>
	public override string GetExampleRequestHeader()
	{
		return "https://127.0.0.1:9508/api?command=Unhold&CallId=Nt3uh&Username=HTTP_User_1&Password=qwe123";
	}
}

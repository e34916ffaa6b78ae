/*
 * Sends an SMS on behalf of the API user and finishes at once, without waiting for delivery.
 * OnStarted copies Sender, Recipient and Message into a new OzMessage and sets the user's ID as
 * the source connection. It addresses the message to a fixed outbound connection name, logs it and
 * wraps it in a delivery task. It hands that task to the user's outbound message queue, marks the
 * command completed and returns OK together with the task's ID.
 */
using Ozeki.Ext.Api.Http;

namespace Ozeki.OzML.Commands;

/// <summary>
/// Sample usage of the SendSms command:<br/>
/// &lt;SendSms Recipient="+062554670" Sender="+06555555555"> 
/// This text will be sent by SMS. 
/// So this is the last lesson.&lt;/SendSms>
/// </summary>
[OzA_NiceTypeName("SendSms")]
[OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_SendSms))]
[OzA_Description(
	"The SendSms command is used for sending SMS messages to mobile phones.",
	Description100 = "To send an SMS you need to connect to an SMS modem or an SMPP server. After you connect you need to set up a dial plan.",
	Description1000 =       "You can use it to send out SMS based receipts. For example a customer pays through an IVR and gets an SMS receipt. " +
	                        "You can also use it to send out a new password for a client as a response to his IVR based request. " +
	                        "Or if a client orders a product through IVR, he/she could get the payment details in SMS.")]
[OzA_Example(Title = "Simple example",
	Description = "An SMS is sent to +062554670 with this content: 'Hello! How are you?'.",
	ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n" +
		"</Response>")]
[OzA_Example(Title = "Detailed example",
	Description = "1st the speach engine reads: 'An SMS will be sent to +062554670.'. " +
		"Then an SMS is sent to +062554670 with this content: 'Hello! How are you?'. " +
		"Then the speach engine says: 'The SMS has been sent.'. " +
		"At the end the call is hanged up.",
	ExampleCode = "<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Speak>An SMS will be sent to +062554670.</Speak>\r\n" +
		"    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n" +
		"    <Speak>The SMS has been sent.</Speak>\r\n" +
		"    <Hangup></Hangup>\r\n" +
		"</Response>")]
class OzApi_Command_SendSms : OzApi_Command_Abstract
{
	const string simpleExample =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n" +
		"</Response>";

	const string detailedExample =
		"<?xml version=\"1.0\"?>\r\n" +
		"<Response>\r\n" +
		"    <Speak>An SMS will be sent to +062554670.</Speak>\r\n" +
		"    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n" +
		"    <Speak>The SMS has been sent.</Speak>\r\n" +
		"    <Hangup></Hangup>\r\n" +
		"</Response>";
	const string usedInNotify = "SendSms command is used in OzML responses to these Api Extension Control notifications: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected";

	[OzA_Api_Param("Sender",
		"Sender number of the message.",
		"+061554669", false, false)]
	public string Sender { get; set; }

	[OzA_Api_Param("Recipient",
		"Destination number of the message.",
		"+061554670", true, false)]
	public string Recipient { get; set; }

	[OzA_Api_Param("Message",
		"Message text to send.",
		"Hello world", true, true)]
	public string Message { get; set; }

	[OzA_Api_Param("DeliveryReportURL",
		"URL that will be requested with delivery details when delivery report arrives to this message.",
		"http://yourapp.com/smsdelivered.php", false, false)]
	public string DeliveryReportURL { get; set; }

	public override string Name
	{
		get { return "SendSms"; }
	}

	public override string Description
	{
		get { return "Send SMS originating with the specified parameters originating from an API extension."; }
	}

	public override bool RequestSupported
	{
		get { return true; }
	}

	public override bool ResponseSupported
	{
		get { return true; }
	}

	// False means this command can run without an active call, which matches OnStarted: it uses
	// only context.User and never reads a call from the context.
	public override bool NeedCall
	{
		get { return false; }
	}

	public override List<OzApi_ResponseCodes> Responses
	{
		get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.UpdateSucceded }; }
	}

	public override OzApi_CommandCategory Category
	{
		get { return OzApi_CommandCategory.Misc; }
	}

	public OzApi_Command_SendSms()
	{
	}

	// Runs synchronously. The context must carry a User, because its ID, log source and Msg are
	// all dereferenced. Sender, Recipient and Message are copied as they are, with no checks, so a
	// null property reaches the message as null.
	public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
	{
		OzMessage sms = new OzMessage();
		// The source connection is the API user's own ID, so the message is attributed to that
		// user, not to the Sender number.
		sms.FromConnection = context.User.ID;
		sms.FromAddress = Sender;
		sms.ToAddress = Recipient;
		// The destination connection is a fixed name rather than one chosen per recipient.
		sms.ToConnection = "Any_SMS_Connection@localhost";
		sms.Text = Message;
		OzLogger.Log(context.User.LogSource, LogLevel.Information, context.ToString() + " - Sending SMS. " + sms.ToString());

		// The task is kept in a local so its ID can be read after it has been queued.
		OzMessageDeliveryTask task = new OzMessageDeliveryTask(sms);
		context.User.Msg.Out(task);
		// Completion is signalled right after queuing. The command does not stay active while the
		// SMS is being delivered.
		OnCompleted(false);
		// SmsId carries the queued task's ID back in the response, so the caller gets an
		// identifier for the message even though delivery has not happened yet.
		return new OzApi_CommandResult_SendSms(OzApi_ResponseCodes.OK) { SmsId = task.ID };
	}

	// A sample HTTP request for this command, with the plus signs of the phone numbers URL-encoded
	// as %2b.
	public override string GetExampleRequestHeader()
	{
		return "https://127.0.0.1:9508/?command=SendSms&ApiExtension=9997&Sender=%2b0615546669&Recpipent=%2b0615546670&Message=Hello+world&DeliveryReportURL=http://yourapp.com/smsdelivered.php";
	}
}

using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using MessageBird.Net;
using Newtonsoft.Json.Linq;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The SMS service provider clients (177): what each family sends to its provider and how it reads
/// the answer, and what the providers' callbacks turn into. Providers whose URL is a setting are
/// pointed at a local listener that answers like the provider; those whose host is fixed in code
/// get their answer parser fed an answer of the provider's shape.
/// </summary>
public class ProviderRulesTests
{
    public ProviderRulesTests()
    {
        // Protocol layers run their jobs on the background feature's threads.
        OzFeatureBackground.Instance.Start();
    }

    /// <summary>
    /// A local HTTP listener standing in for a provider: it records each request and answers with
    /// the next status and body.
    /// </summary>
    sealed class ProviderStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Answers are given out in the order passed. Serve leaves the last one in place, so every
        /// later request repeats it.
        /// </summary>
        readonly Queue<(int, string)> _answers = new Queue<(int, string)>();
        /// <summary>
        /// Written from the Serve loop's thread under a lock on the list itself: one entry per
        /// request, in arrival order.
        /// </summary>
        public readonly List<(string Method, string Path, string Authorization, string Body)> Requests = new();
        public readonly string Url;

        public ProviderStandIn(params (int Status, string Body)[] answers)
        {
            foreach (var a in answers) _answers.Enqueue(a);
            // Binding to port 0 makes the system pick a free loopback port. The probe is stopped
            // at once so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                // GetContextAsync throws once Dispose closes the listener, which ends the loop.
                try { c = await _listener.GetContextAsync(); } catch { return; }
                // The body is read in full before answering, so the recorded request holds it.
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                (int status, string answer) = _answers.Count > 1 ? _answers.Dequeue() : _answers.Peek();
                lock (Requests) Requests.Add((c.Request.HttpMethod, c.Request.Url.AbsolutePath, c.Request.Headers["Authorization"], body));
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                c.Response.StatusCode = status;
                c.Response.ContentType = "application/json";
                c.Response.OutputStream.Write(bytes);
                c.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// Builds a delivery task whose sender and recipient numbers are the ones the REST test expects
    /// in the posted JSON; only the text varies.
    /// </summary>
    static OzMessageDeliveryTask Task1(string text = "Hello") =>
        new OzMessageDeliveryTask(new OzMessage("user", "+36209999999", "provider", "+36201111111", text));

    static void WaitFor(Func<bool> done)
    {
        // Polls up to 100 times, 100 ms apart (about ten seconds), then asserts. A layer that
        // never answers fails the test instead of hanging it.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>
    /// Sends through the layer as its connection does (the layer submits on its own thread) and
    /// returns whether the submit succeeded with its reference or error text.
    /// </summary>
    static (bool, string) Send(OzP layer, object data)
    {
        (bool, string)? outcome = null;
        // Success records the transfer reference. Failure joins the transfer message and the
        // reference into one string, so tests can search for either with Contains.
        EventHandler<OzPDUTransferEventArgs> ok = (_, e) => outcome = (true, e.TransferReferenceID);
        EventHandler<OzPDUTransferEventArgs> failed = (_, e) => outcome = (false, e.TransferMessage + " " + e.TransferReferenceID);
        layer.OnSubmitSuccessful += ok;
        layer.OnSubmitFailed += failed;
        // The out value is discarded: the outcome arrives only through the events, which are
        // raised on the layer's own thread.
        layer.SendData(data, out _);
        WaitFor(() => outcome != null);
        // Handlers are removed after each send, so this call's closure does not catch the events
        // of a later Send on the same layer.
        layer.OnSubmitSuccessful -= ok;
        layer.OnSubmitFailed -= failed;
        return outcome.Value;
    }

    /// <summary>
    /// Connecting completes after Connect returns, so the tests wait on IsConnected before sending.
    /// </summary>
    static void Connect(OzP layer)
    {
        layer.Connect();
        WaitFor(() => layer.IsConnected);
    }

    [Fact]
    public void RestProviderPostsTheMessageToItsUrlAndReadsTheIdOrTheErrorOfTheAnswer()
    {
        // Infobip takes its base URL from the user; its answers as the provider gives them.
        using var provider = new ProviderStandIn(
            (200, "{\"messages\":[{\"to\":\"+36201111111\",\"status\":{\"groupId\":1,\"groupName\":\"PENDING\",\"id\":26},\"messageId\":\"ib-1\"}]}"),
            (401, "{\"requestError\":{\"serviceException\":{\"messageId\":\"UNAUTHORIZED\",\"text\":\"Invalid login details\"}}}"));
        var conf = new OzConf_P_Infobip { BaseUrl = provider.Url, ApiKey = "key1" };
        var layer = new OzP_Infobip(conf);
        Connect(layer);

        // The first send consumes the 200 answer, whose messageId becomes the reference.
        var (ok, reference) = Send(layer, Task1());

        Assert.True(ok);
        Assert.Equal("ib-1", reference);
        // Single also proves the first send made exactly one request.
        var request = provider.Requests.Single();
        Assert.Equal(("POST", "/sms/1/text/single", "App key1"), (request.Method, request.Path, request.Authorization));
        var json = JObject.Parse(request.Body);
        Assert.Equal(("+36209999999", "+36201111111", "Hello"), ((string)json["from"], (string)json["to"], (string)json["text"]));

        (ok, reference) = Send(layer, Task1());
        Assert.False(ok);
        Assert.True(reference.Contains("Invalid login details"), reference);
    }

    [Fact]
    public void MessageBirdClientPostsTheMessageAndReadsTheIdWhenTheRecipientIsSent()
    {
        using var provider = new ProviderStandIn(
            (201, "{\"id\":\"mb-1\",\"recipients\":{\"totalCount\":1,\"items\":[{\"recipient\":36201111111,\"status\":\"sent\"}]}}"),
            (201, "{\"id\":\"mb-2\",\"recipients\":{\"totalCount\":1,\"items\":[{\"recipient\":36201111111,\"status\":\"delivery_failed\"}]}}"));
        var layer = new OzP_MessageBird(new OzConf_P_MessageBird { AccessKey = "live_key" });
        Connect(layer);
        // The client library's endpoint, the field its requests go to.
        var client = (RestClient)typeof(OzP_MessageBird).GetField("restClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer);
        client.Endpoint = provider.Url;
        // The recipient has no leading plus, and the posted JSON carries it as a number, which is
        // why it is read back as long below.
        var pdu = new OzPDU_SMS { NiceOriginator = "+36209999999", NiceRecipient = "36201111111" };
        pdu.TP_UD.Payload = "Hello";

        var (ok, reference) = Send(layer, pdu);
        Assert.True(ok);
        Assert.Equal("mb-1", reference);
        var request = provider.Requests.Single();
        Assert.Equal(("POST", "/messages", "AccessKey live_key"), (request.Method, request.Path, request.Authorization));
        var json = JObject.Parse(request.Body);
        Assert.Equal(("36209999999", 36201111111L, "Hello"), ((string)json["originator"], (long)json["recipients"][0], (string)json["body"]));

        (ok, reference) = Send(layer, pdu);
        Assert.False(ok);
        Assert.Contains("DeliveryFailed", reference);
    }

    /// <summary>
    /// Runs the answer through the layer's own checks and reference reading, as the layer does
    /// with the answer of its fixed provider host.
    /// </summary>
    static string ReadAnswer(OzP_HttpRestSMS layer, HttpStatusCode status, string json)
    {
        var answer = new OzHttpDownloadParams { ResponseStatusCode = status, ResponseString = json };
        // The answer object carries only the status code and raw text. The same JSON is also
        // parsed here because both methods also take the parsed root.
        JToken root = JToken.Parse(json);
        try
        {
            // Both methods are private and reached by name. The validation throws on a refused
            // answer, and the reference is read only if it passes.
            typeof(OzP_HttpRestSMS).GetMethod("validateResponse_ThrowIfFailed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(layer, new object[] { answer, root });
            return (string)typeof(OzP_HttpRestSMS).GetMethod("ReadSubmitReference", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(layer, new object[] { answer, root });
        }
        catch (TargetInvocationException e)
        {
            // Reflection wraps the method's exception in TargetInvocationException. Its inner
            // message is returned with an error: prefix, so a test can tell a refusal from a
            // reference. A JSON parse failure happens before the try and is not caught.
            return "error: " + e.InnerException.Message;
        }
    }

    [Fact]
    public void FixedHostProvidersReadTheirIdFromTheirAnswerAndRefuseTheirErrorAnswer()
    {
        // Each layer gets an empty config, since only its answer reading runs. The accepted
        // statuses differ by provider: 201, 202, 200, 201 and 200 below.
        var twilio = new OzP_Twilio(new OzConf_P_Twilio());
        Assert.Equal("SM1", ReadAnswer(twilio, HttpStatusCode.Created, "{\"sid\":\"SM1\",\"status\":\"queued\",\"error_code\":null,\"error_message\":null}"));
        // Only 201 Created is an accepted message.
        Assert.StartsWith("error: ", ReadAnswer(twilio, HttpStatusCode.BadRequest, "{\"code\":21211,\"message\":\"Invalid To\",\"more_info\":\"x\",\"status\":400}"));

        var clickatell = new OzP_Clickatell(new OzConf_P_Clickatell());
        Assert.Equal("ca-1", ReadAnswer(clickatell, HttpStatusCode.Accepted, "{\"messages\":[{\"apiMessageId\":\"ca-1\",\"accepted\":true,\"to\":\"36201111111\"}],\"errorCode\":null}"));
        Assert.Contains("Invalid or missing parameter", ReadAnswer(clickatell, HttpStatusCode.BadRequest, "{\"messages\":[],\"errorCode\":101,\"error\":\"Invalid or missing parameter\",\"errorDescription\":\"to\"}"));
        // A message the gateway did not accept is refused with its own error, though the array is not empty.
        Assert.Contains("Invalid destination address", ReadAnswer(clickatell, HttpStatusCode.Accepted, "{\"messages\":[{\"apiMessageId\":null,\"accepted\":false,\"to\":\"1\",\"errorCode\":105,\"error\":\"Invalid destination address\",\"errorDescription\":\"to\"}],\"errorCode\":null}"));

        var telnyx = new OzP_Telnyx(new OzConf_P_Telnyx());
        Assert.Equal("tx-1", ReadAnswer(telnyx, HttpStatusCode.OK, "{\"data\":{\"id\":\"tx-1\",\"to\":[{\"phone_number\":\"+36201111111\",\"status\":\"queued\"}],\"errors\":[]},\"errors\":[]}"));

        var sinch = new OzP_Sinch(new OzConf_P_Sinch());
        Assert.Equal("sn-1", ReadAnswer(sinch, HttpStatusCode.Created, "{\"id\":\"sn-1\",\"to\":[\"36201111111\"],\"canceled\":false}"));

        var clickSend = new OzP_ClickSend(new OzConf_P_ClickSend());
        // Here the reference sits deepest, in the first element of data.messages.
        Assert.Equal("cs-1", ReadAnswer(clickSend, HttpStatusCode.OK, "{\"http_code\":200,\"response_code\":\"SUCCESS\",\"data\":{\"messages\":[{\"message_id\":\"cs-1\",\"status\":\"SUCCESS\"}]}}"));
    }

    [Fact]
    public void NexmoAnswerGivesTheMessageIdOrTheStatusText()
    {
        var layer = new OzP_Nexmo(new OzConf_P_Nexmo());
        // processResponse takes the answer text and an out parameter. Invoke writes the out value
        // back into args[1], which is why a fresh array is built for each call.
        MethodInfo process = typeof(OzP_Nexmo).GetMethod("processResponse", BindingFlags.NonPublic | BindingFlags.Instance);
        object[] args = { "{\"message-count\":\"1\",\"messages\":[{\"to\":\"36201111111\",\"message-id\":\"nx-1\",\"status\":\"0\"}]}", null };

        Assert.Equal(OzProcResult.Success, process.Invoke(layer, args));
        Assert.Equal("nx-1", args[1]);

        args = new object[] { "{\"message-count\":\"1\",\"messages\":[{\"status\":\"4\",\"error-text\":\"Bad Credentials\"}]}", null };
        // A non-zero status gives Rejected, and the out text explains it in terms of the api_key
        // and api_secret settings.
        Assert.Equal(OzProcResult.Rejected, process.Invoke(layer, args));
        Assert.Contains("api_key / api_secret", (string)args[1]);
    }

    [Fact]
    public void ProviderConnectionFormsHoldTheSettingsOfTheirConfig()
    {
        // The create and Configure forms are built from the connection: the settings of its
        // config (the provider's URL and credentials) are on them.
        static HashSet<string> Fields(OzC c) => OzPropertyTree.GetPropertyTree4Form(c, new OzGForm_Style()).Select(x => x.FormAttr.Name).ToHashSet();

        Assert.Superset(new HashSet<string> { "Name", "ApiUrl", "Username", "Password" }, Fields(new OzC_GalrotroClient()));
        Assert.Superset(new HashSet<string> { "Name", "SmsServiceUrl", "AccessTokenUrl", "ConsumerKey", "ConsumerSecret" }, Fields(new OzC_MtnMadapiRestClient()));
        Assert.Superset(new HashSet<string> { "Name", "SmsServiceUrl", "DataFormat" }, Fields(new OzC_HttpClientRest_ISMSConnection()));
    }

    /// <summary>
    /// Subscribes before any callback is fed, so the list fills in the order ProcessRequest raises
    /// OnDataReceived. The asserts index into it by that order.
    /// </summary>
    static List<object> Received(OzP layer)
    {
        var received = new List<object>();
        layer.OnDataReceived += (_, e) => received.Add(e.PDU);
        return received;
    }

    [Fact]
    public void ProviderCallbacksBecomeDeliveryReportsAndIncomingMessages()
    {
        var nexmo = new OzP_Nexmo(new OzConf_P_Nexmo());
        var fromNexmo = Received(nexmo);
        // A JSON body with a status becomes a delivery report. The form-encoded bodies after it,
        // which carry text, become incoming messages.
        nexmo.ProcessRequest("{\"msisdn\":\"36201111111\",\"to\":\"36209999999\",\"messageId\":\"nx-1\",\"status\":\"delivered\"}");
        nexmo.ProcessRequest("msisdn=36201111111&to=36209999999&messageId=nx-2&text=Hi+there&type=text");
        // The text carries an escaped ampersand, equals sign and quote. The assert below expects
        // them decoded in the text, so they must not split the body into extra fields.
        nexmo.ProcessRequest("msisdn=36201111111&to=36209999999&messageId=nx-3&text=Tom+%26+Jerry%3D%22pals%22&type=text");

        var messageBird = new OzP_MessageBird(new OzConf_P_MessageBird());
        var fromMessageBird = Received(messageBird);
        messageBird.ProcessRequest("id=mb-1&recipient=36201111111&status=delivered");
        messageBird.ProcessRequest("originator=36201111111&recipient=36209999999&sender=36201111111&message=Hi+there");
        messageBird.ProcessRequest("originator=36201111111&recipient=36209999999&sender=36201111111&message=Tom+%26+Jerry%3D%22pals%22");

        var galrotro = new OzP_Galrotro(new OzConf_P_Galrotro());
        var fromGalrotro = Received(galrotro);
        // Each recognised callback is answered with errorcode=0. As asserted below, a report with
        // state 4 becomes Delivered and one with state 3 becomes NotDelivered.
        Assert.Equal("errorcode=0", galrotro.ProcessRequest(new() { ["type"] = "SMSDeliveryReport", ["id"] = "gr-1", ["state"] = "4", ["finaldate"] = "20300102030405", ["statuserrorcode"] = "0" }));
        Assert.Equal("errorcode=0", galrotro.ProcessRequest(new() { ["type"] = "SMSDeliveryReport", ["id"] = "gr-2", ["state"] = "3", ["finaldate"] = "20300102030405", ["statuserrorcode"] = "0" }));
        Assert.Equal("errorcode=0", galrotro.ProcessRequest(new() { ["type"] = "SMSMessage", ["id"] = "gr-3", ["timestamp"] = "20300102030405", ["src"] = "+36201111111", ["dst"] = "+36209999999", ["text"] = "Hi there", ["pid"] = "0" }));
        // An unknown callback kind is answered with an error code.
        Assert.StartsWith("errorcode=3", galrotro.ProcessRequest(new() { ["type"] = "Other" }));

        // Casts a captured PDU to the report type and reads the reference and status, or to the
        // message type and reads the sender and decoded text.
        static (string, OzDeliveryReport.DeliveryStatusType) Report(object pdu) =>
            (((OzPDU_SMS_MO_DELIVERY_REPORT)pdu).TP_MR.StringValue, ((OzPDU_SMS_MO_DELIVERY_REPORT)pdu).TP_ST.Value);
        static (string, string) Incoming(object pdu) =>
            (((OzPDU_SMS)pdu).NiceOriginator, ((OzPDU_SMS)pdu).TP_UD.PayloadOriginalUnencoded);

        Assert.Equal(("nx-1", OzDeliveryReport.DeliveryStatusType.Delivered), Report(fromNexmo[0]));
        Assert.Equal(("36201111111", "Hi there"), Incoming(fromNexmo[1]));
        // An ampersand, equals sign or quote in the text stays in it.
        Assert.Equal(("36201111111", "Tom & Jerry=\"pals\""), Incoming(fromNexmo[2]));
        Assert.Equal(("mb-1", OzDeliveryReport.DeliveryStatusType.Delivered), Report(fromMessageBird[0]));
        Assert.Equal(("36201111111", "Hi there"), Incoming(fromMessageBird[1]));
        Assert.Equal(("36201111111", "Tom & Jerry=\"pals\""), Incoming(fromMessageBird[2]));
        Assert.Equal(("gr-1", OzDeliveryReport.DeliveryStatusType.Delivered), Report(fromGalrotro[0]));
        Assert.Equal(("gr-2", OzDeliveryReport.DeliveryStatusType.NotDelivered), Report(fromGalrotro[1]));
        Assert.Equal("Hi there", Incoming(fromGalrotro[2]).Item2);
        // The refused Other callback raises nothing, so only three PDUs arrive.
        Assert.Equal(3, fromGalrotro.Count);
    }
}

using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The browser orientation sensor: the browser's script reports the device's orientation to the
/// sensor's control on the desktop, and the connection sends it on as a message.
/// </summary>
[Collection("Connection manager")]
public class BrowserSensorTests
{
    [Fact]
    public void OrientationReportedByTheBrowserIsSentOnAsAzimuthPitchAndRoll()
    {
        var sensor = new OzC_OrientationSensor_Web { Name = "orientation" };
        var phone = AppConnectionTests.RouteThrough(sensor);
        AppConnectionTests.WaitFor(() => sensor.ConnectionState == OzConnectionState.Connected);
        // The desktop's tray place of the orientation sensors holds the sensor's control.
        var control = (OzGPC)Assert.Single(new OzTrayIcon_OrientationSensor().OfType<OzGPC_OrientationSensor_Web>());
        var logged = new List<string>();
        EventHandler<OzLoggerEventArgs> hook = (s, e) => { lock (logged) logged.Add(e.LogMessage.Message); };
        OzLogger.OnLogWrite += hook;

        control.OnClientActionReceived(new OzHttpRequestParams(null, control, new OzHttpSession("session1"),
            new Dictionary<string, string> { ["ca"] = "DeviceOrientation", ["x"] = "10", ["y"] = "20", ["z"] = "30" }, new OzHttpResp(), control.ID));

        AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
        OzLogger.OnLogWrite -= hook;
        Assert.Equal("azimuth:30;pitch:10;roll:20", phone.Got[0].Text);
        Assert.Equal("30.000000°", sensor.Azimuth);
        // The reading leaves a line in the connection's log (as the VR sensor's "Position: ...").
        lock (logged) Assert.Contains("Orientation: azimuth:30;pitch:10;roll:20", logged);
    }

    /// <summary>
    /// With no route for it, a reading goes to the To address on the connection's Advanced tab
    /// (as a GPS connection's position does); it was sent without one and dropped unrouted.
    /// </summary>
    [Fact]
    public void OrientationReadingGoesToTheToAddressOfTheConnectionWithoutARoute()
    {
        var sensor = new OzC_OrientationSensor_Web { Name = "orientation" };
        sensor.Config.ToAddressOutgoing = "phone";
        var phone = AppConnectionTests.RouteThrough(sensor);
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true)!);
        AppConnectionTests.WaitFor(() => sensor.ConnectionState == OzConnectionState.Connected);
        var control = (OzGPC)Assert.Single(new OzTrayIcon_OrientationSensor().OfType<OzGPC_OrientationSensor_Web>());

        control.OnClientActionReceived(new OzHttpRequestParams(null, control, new OzHttpSession("session1"),
            new Dictionary<string, string> { ["ca"] = "DeviceOrientation", ["x"] = "10", ["y"] = "20", ["z"] = "30" }, new OzHttpResp(), control.ID));

        AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
        Assert.Equal("azimuth:30;pitch:10;roll:20", phone.Got[0].Text);
    }

    /// <summary>
    /// The VR sensor's reading (its frame's deviceorientation report) goes to the To address on its
    /// Advanced tab with no route, as the orientation sensor's; it went with no To and was lost.
    /// </summary>
    [Fact]
    public void VRReadingGoesToTheToAddressOfTheConnectionWithoutARoute()
    {
        var sensor = new OzC_BrowserVR { Name = "vr" };
        sensor.Config.ToAddressOutgoing = "phone";
        var phone = AppConnectionTests.RouteThrough(sensor);
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true)!);
        AppConnectionTests.WaitFor(() => sensor.ConnectionState == OzConnectionState.Connected);
        var control = (OzGPC)Assert.Single(new OzTrayIcon_VRSensor().OfType<OzGPC_BrowserVR>());

        control.OnClientActionReceived(new OzHttpRequestParams(null, control, new OzHttpSession("session1"),
            new Dictionary<string, string> { ["ca"] = "DeviceOrientation", ["x"] = "11", ["y"] = "22", ["z"] = "33" }, new OzHttpResp(), control.ID));

        AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
        Assert.Equal("x:11;y:22;z:33", phone.Got[0].Text);
    }

    /// <summary>
    /// A word the browser's speech recognition reports goes to the speech to text connection's To
    /// address with no route; it went with no To and was lost.
    /// </summary>
    [Fact]
    public void RecognisedWordGoesToTheToAddressOfTheSpeechToTextConnectionWithoutARoute()
    {
        var speech = new OzC_SpeechToText_Web { Name = "speech" };
        speech.Config.ToAddressOutgoing = "phone";
        // It connects only with a word to detect.
        var word = new OzSimpleWord { Name = "hello" };
        speech.DetectableWords.Add(word);
        try
        {
            var phone = AppConnectionTests.RouteThrough(speech);
            OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true)!);
            AppConnectionTests.WaitFor(() => speech.ConnectionState == OzConnectionState.Connected);
            var control = (OzGPC)Assert.Single(new OzTrayIcon_SpeechToText().OfType<OzGPC_SpeechToText_Web>());

            control.OnClientActionReceived(new OzHttpRequestParams(null, control, new OzHttpSession("session1"),
                new Dictionary<string, string> { ["ca"] = "SpeechResult", ["word"] = "hello", ["confidence"] = "0.9" }, new OzHttpResp(), control.ID));

            AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
            Assert.Equal("hello", phone.Got[0].Text);
        }
        finally
        {
            speech.DetectableWords.Remove(word);
        }
    }

    /// <summary>
    /// Text to speech with no address is spoken on each page open with its control, every page in
    /// its own session; the first page took the speech for its session alone.
    /// </summary>
    [Fact]
    public void SpeechWithoutAnAddressIsSpokenOnEveryOpenPage()
    {
        var speech = new OzC_TextToSpeech_Web { Name = "speech" };
        var pages = new[] { new OzHttpSession("speechpage1"), new OzHttpSession("speechpage2") };
        try
        {
            foreach (var session in pages)
            {
                OzHttpSessionManager.Instance.Add(session);
                var control = new OzGPC_TextToSpeech_Web(speech);
                control.IndexB(new OzHttpRequestParams(null, control, session, new Dictionary<string, string>(), new OzHttpResp(), control.ID));
            }

            speech.Speak("Hello");

            Assert.All(pages, session => Assert.Contains(session.TakeExecutes(), js => js.Contains("SpeakTextInBrowser") && js.Contains("Hello")));
        }
        finally
        {
            foreach (var session in pages)
                OzHttpSessionManager.Instance.Remove(session);
        }
    }

    /// <summary>
    /// The speech to text connection's Detectable words tab: Create new offers the word types
    /// (simple word, word set); it opened an empty form of the base type, so no word could be added.
    /// </summary>
    [Fact]
    public void CreateNewDetectableWordOffersTheWordTypes()
    {
        typeof(OzFeature).GetMethod("DoRegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(OzFeatureBrowserSpeech.Instance, null);
        var speech = new OzC_SpeechToText_Web { Name = "speech" };
        // The tab's page is the admin of the connection's word list (OzGPC_EntityDetails.createTab_ItemManager).
        var admin = (OzGPC_GWF<OzDetectableWord>)speech.DetectableWords.Admin();

        admin.CallAddButton_Click(null);

        var shown = Assert.IsType<OzGPC_Container>(admin.FormContainer.Content);
        Assert.IsType<OzGPC_TypeSelector_DetectableWord>(shown.Content);
        admin.Dispose();
    }

    /// <summary>
    /// Control Panel > Create new Connection offers "Browser sensor", under which the orientation
    /// sensor is chosen.
    /// </summary>
    [Fact]
    public void OrientationSensorIsOfferedAmongNewConnectionsUnderBrowserSensor()
    {
        foreach (OzFeature feature in new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBrowserOrientation.Instance })
            typeof(OzFeature).GetMethod("DoRegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(feature, null);

        Assert.Contains(typeof(OzC_SensorBrowser), new OzTypeSelector_C().RegisteredTypeList);
        var browserSensors = (OzTypeSelector)Activator.CreateInstance(OzEntityDescription.Create(typeof(OzC_SensorBrowser)).TypeSelector)!;
        Assert.Contains(typeof(OzC_OrientationSensor_Web), browserSensors.RegisteredTypeList);
    }
}

using System.Net;
using System.Reflection;
using Ozeki;
using Ozeki.OzML;
using Ozeki.OzML.Commands;
using Ozeki.PBX;
using Ozeki.VoIP;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The phone system (174): a phone's REGISTER digest checked against its SIP extension, the dial
/// plan's destination of a dialed number, OzML text turned into commands, the call history grid,
/// a registration's renewal and backup and the PBX service's authentication provider.
/// </summary>
[Collection("Connection manager")]
public class PbxTests
{
    /// <summary>
    /// As the PBX feature does before its service installer runs: a SIP phone's password hash
    /// makes the PBX service (saved in the data folder), whose new configuration takes this
    /// provider; made without it, the Server would authenticate phones by its first provider.
    /// </summary>
    static void RegisterSipProvider() => typeof(OzFeaturePBX).GetMethod("registerAuthenticationProvider", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OzFeaturePBX.Instance, null);

    [Fact]
    public void ARegisterDigestIsCheckedAgainstTheSipExtensionsPassword()
    {
        RegisterSipProvider();
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        var phone = new OzC_PbxExtension_SipPhone { Name = "1001" };
        OzConnectionManager.Instance.Add(phone);
        var provider = new OzAuthenticationProviderSIP();
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Register("1001"));
        phone.Password = "p1001";

        OzAuthenticationStatus Register(string password)
        {
            // What a phone answers to the PBX's challenge (RFC 2617 without qop).
            var info = new RequestAuthenticationInfo { AuthName = "1001", Realm = OzC_PbxExtension_SipPhone.PbxRealm, Nonce = "4f7a", Uri = "sip:127.0.0.1", Method = "REGISTER" };
            string response = DigestAuthentication.ComputeResponse(DigestAuthentication.HA1("1001", info.Realm, password), info);
            var request = new OzAuthenticationRequestSIP { Username = "1001", Password = response, Method = "REGISTER", Nonce = "4f7a", Uri = "sip:127.0.0.1" };
            return provider.Authenticate(request).Status;
        }

        Assert.Equal(OzAuthenticationStatus.UserSuccessfullyLoggedIn, Register("p1001"));
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Register("wrong"));
    }

    [Fact]
    public void TheDialPlanSendsADialedNumberToThatExtensionOnlyOnTheFirstRouting()
    {
        var plan = OzPbxDialPlan.CreateInstance(OzLogSource.Create("PBX test"));
        var dial = new DialInfo("1002", new SIPAddress("1001", "1001", "127.0.0.1"));

        var destination = Assert.IsType<Destination>(plan.GetDestination(new RouteInfo(null, dial, RoutingState.Calling)));

        Assert.Equal("1002", destination.ExtensionID);
        Assert.Null(plan.GetDestination(new RouteInfo(null, dial, RoutingState.Busy)));
    }

    [Fact]
    public void OzMLIsReadIntoItsCommandsAndAnUnknownCommandIsRefused()
    {
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Delay), OzApi_ExecutePbx.Instance);
        OzApi_Commands.AddCommand(typeof(OzApi_Command_ListExtensions), OzApi_ExecutePbx.Instance);
        var parser = new OzMLCommandParser();

        var commands = parser.ParseResponseXmlCommands("<Response><Delay Time='3'/><ListExtensions/></Response>", out var error);

        Assert.Equal((int)OzApi_ResponseCodes.Ok, error.Code);
        Assert.Equal(3, Assert.IsType<OzApi_Command_Delay>(commands[0]).Time);
        Assert.IsType<OzApi_Command_ListExtensions>(commands[1]);
        Assert.Null(parser.ParseResponseXmlCommands("<Response><Dance/></Response>", out error));
        Assert.Equal((int)OzApi_ResponseCodes.NotImplementedCommand, error.Code);
    }

    [Fact]
    public void ANewPbxServiceAuthenticatesPhonesByTheSipProvider()
    {
        RegisterSipProvider();

        Assert.IsType<OzAuthenticationProviderSIP>(new OzConf_Srv_Pbx().AuthProvider.Item);
    }

    /// <summary>
    /// An IVR extension made while the PBX runs (its service installed by an earlier extension) is
    /// connected as those the PBX connects at its start: its script is checked, so its calls are
    /// not rejected as "Invalid XML".
    /// </summary>
    [Fact]
    public void AnIvrExtensionAddedToARunningPbxChecksItsScript()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        typeof(OzPbxExtensionManager).GetMethod("CreateInstance", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Delay), OzApi_ExecutePbx.Instance);
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Speak), OzApi_ExecutePbx.Instance);
        // As after the first extension installed the PBX service.
        var installer = OzPbxServiceInstaller.Instance;
        var installed = typeof(OzPbxServiceInstaller).GetField("_pbxServiceInstalled", BindingFlags.NonPublic | BindingFlags.Instance);
        installed.SetValue(installer, true);
        installer.Start();
        try
        {
            var ivr = new OzC_PbxExtension_Ivr("1822");
            OzConnectionManager.Instance.Add(ivr);

            Assert.True(ivr.IsValidOzML);
        }
        finally
        {
            installer.Stop();
            installed.SetValue(installer, false);
        }
    }

    /// <summary>
    /// The HTTP API's ListActiveCalls before the first extension installs the PBX service: the PBX
    /// feature, which registers the command, has made the call manager it lists from.
    /// </summary>
    [Fact]
    public void ListActiveCallsAnswersBeforeThePbxIsBuilt()
    {
        var instance = typeof(OzPbxCallManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        object made = instance.GetValue(null);
        instance.SetValue(null, null);
        try
        {
            // As the kernel initializes the feature at its start.
            typeof(OzFeaturePBX).GetMethod("DoInitialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OzFeaturePBX.Instance, null);

            var result = new OzApi_Command_ListActiveCalls().OnStarted(new OzApi_Context { User = new OzC_HttpUser { Username = "f34api" } });

            Assert.Equal((int)OzApi_ResponseCodes.OK, result.Code);
        }
        finally
        {
            instance.SetValue(null, made);
        }
    }

    [Fact]
    public void TheCallHistoryGridShowsACallWithItsDuration()
    {
        var history = new OzItemManager<OzCallHistoryEntry>();
        history.Add(new OzCallHistoryEntry("1001", "1001", "1002", "1002", SessionState.ClosingCall, DateTime.Now) { TalkDuration = TimeSpan.FromSeconds(64) });

        // As the Calls page (Page_Pbx_Calls) makes its Call history grid.
        var grid = (OzGPC_Grid<OzCallHistoryEntry>)history.Admin(OzAdminType.Grid);
        grid.GenerateTable();
        string html = grid.Model.Table.GetHTML();

        Assert.Contains(">Dialed<", html);
        Assert.Contains(">00:01:04<", html);
    }

    [Fact]
    public void ACallsHistoryShowsItsTransferredLegUnderTheCall()
    {
        // A call (m1) and the leg it was transferred to (c1), as OzSessionEx.Log saves them.
        OzCallHistoryEntry Leg(string id, string parent, int second)
        {
            var entry = new OzCallHistoryEntry("1001", "1001", "1002", "1002", SessionState.ClosingCall, DateTime.Now.AddSeconds(second));
            foreach (var (name, value) in new[] { ("MasterSessionId", "m1"), ("SessionId", id), ("ParentSessionId", parent) })
                typeof(OzCallHistoryEntry).GetProperty(name).SetValue(entry, value);
            return entry;
        }
        var call = Leg("m1", null, 0);
        var transfer = Leg("c1", "m1", 1);
        OzCallHistoryManager.Instance.Add(call);
        OzCallHistoryManager.Instance.Add(transfer);
        try
        {
            // As the Details button of the call's row opens its history.
            var list = (Ozeki.PBX.Json.OzJson_CallHistoryDataList)typeof(OzGPC_CallHistoryDialog).GetMethod("createCallHistoryDataList", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new OzGPC_CallHistoryDialog(), new object[] { "m1" });

            Assert.Equal("c1", Assert.Single(Assert.Single(list).Children).SessionId);
        }
        finally
        {
            OzCallHistoryManager.Instance.Remove(call);
            OzCallHistoryManager.Instance.Remove(transfer);
        }
    }

    [Fact]
    public void ABlacklistEntryKeepsItsAddressesWhenItsTextIsRead()
    {
        // As a stored entry is loaded (only its IP list is kept) and its form reads the text.
        var entry = new OzBlacklistEntry { IPList = new OzList<string> { "10.0.0.1", "10.0.0.2" } };
        _ = entry.IPListText;

        Assert.Equal("10.0.0.1, 10.0.0.2", entry.IPListTextPretty);
    }

    [Fact]
    public void ABlacklistEntrysAddressesTypedOneALineMayEndWithANewLine()
    {
        var validator = new OzValidator_IpListOrIpRanges();
        Assert.True(validator.IsValid(null, null, "10.0.0.1\r\n10.0.0.5-10.0.0.9\r\n", out _));
        Assert.False(validator.IsValid(null, null, "10.0.0.1\r\n10.0.0.x\r\n", out _));
    }

    [Fact]
    public void ARegistrationsBackupIsSavedAndReadBack()
    {
        var transport = new Ozeki.Network.TransportInfo(new IPEndPoint(IPAddress.Loopback, 5062), Ozeki.Network.TransportType.Udp, new IPEndPoint(IPAddress.Loopback, 5060));
        var phone = new SIPExtension("1001", "1001", new SIPUAInstanceInfo { Identity = new SIPAddress("1001", "127.0.0.1"), Contact = new SIPAddress("1001", "127.0.0.1:5062"), Transport = transport });

        // As OzSipBackupService keeps a registered phone in its persistent manager.
        byte[] saved = new SIPExtensionBackupInfo(phone).ToSipExtensionBackupConfig().Serialize_Env_ToBytes();
        var loaded = (OzSipBackupConfig)saved.Deserialize_Env_FromBytes(false, null, out _);

        Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5062), loaded.ToSipExtensionBackupInfo().Transport.RemoteEndPoint.ToIPEndPoint());
    }

    [Fact]
    public void ARegistrationRenewedFromThePhonesAddressIsFoundByThatAddress()
    {
        var transport = new Ozeki.Network.TransportInfo(new IPEndPoint(IPAddress.Loopback, 5064), Ozeki.Network.TransportType.Udp, new IPEndPoint(IPAddress.Loopback, 5060));
        SIPExtension Phone() => new SIPExtension("1003", "1003", new SIPUAInstanceInfo { Identity = new SIPAddress("1003", "127.0.0.1"), Contact = new SIPAddress("1003", "127.0.0.1:5064"), Transport = transport });
        var registrations = OzSIPExtensionRegisterContainer.Instance;
        var first = Phone();
        var renewed = Phone();
        try
        {
            // The phone registers, then renews its registration from the same address.
            registrations.TryAddExtension(first.ClientID, first);
            registrations.TryAddExtension(renewed.ClientID, renewed);

            Assert.Same(renewed, registrations.GetExtension(transport));
        }
        finally
        {
            registrations.TryRemoveExtension(renewed.ClientID);
        }
    }
}

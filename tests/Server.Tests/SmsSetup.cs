using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Ozeki;

namespace Server.Tests;

/// <summary>
/// The SMS connections and routes the messaging tests use, put into the program's own
/// configuration store (its connection and routing folders, serialized by the program's
/// serializer) before it starts, and taken out after it stops. The SMS Gateway app's default route
/// out_sms (from any SMS user to any SMS connection) would take these users' messages to any of the
/// connections when it stands above the seeded routes; so the app is set up as
/// launched before (it creates that route on its first launch only) and a stored out_sms is put
/// aside while the tests run.
/// </summary>
public static class SmsSetup
{
    public const string TesterUser = "smstest_http1", LoopbackUser = "smstest_http2", SmppUser = "smstest_http3", Password = "pw1";
    public const string ProviderUser = "smstest_http4", Galrotro = "smstest_galrotro", OzxSender = "smstest_http5";
    public const string SmscSystemId = "smstest", SmscPassword = "smscpw";

    static readonly List<string> Files = new List<string>(), Queues = new List<string>();
    static readonly Dictionary<string, byte[]> PutAside = new Dictionary<string, byte[]>();

    public static void Seed(int smscPort, string providerUrl)
    {
        OzC_HttpUser testerUser = HttpUser(TesterUser), loopbackUser = HttpUser(LoopbackUser), smppUser = HttpUser(SmppUser), providerUser = HttpUser(ProviderUser);

        // Return delivery reports, 3 s after the submit; 1 % undelivered (a stored 0 becomes 25 %).
        var tester = new OzC_TesterConnection { Name = "smstest_tester", IsDeliveryReportTesting = true, IsReturnImmediately = true, DeliveryReportUndeliveredRate = 1 };
        var loopback = new OzC_LoopbackConnection { Name = "smstest_loopback", IsAddressSwap = true };
        var smpp = new OzC_SMSClient_SMPP { Name = "smstest_smpp" };
        smpp.Conf_C_SMSClient_SMPP.TcpClientConfig.RemoteHost = "127.0.0.1";
        smpp.Conf_C_SMSClient_SMPP.TcpClientConfig.RemotePort = smscPort;
        smpp.Conf_C_SMSClient_SMPP.SmppClientConfig.Username = SmscSystemId;
        smpp.Conf_C_SMSClient_SMPP.SmppClientConfig.Password = SmscPassword;
        FillAsTheFormDoes(smpp.Config);
        // A service provider connection whose API URL is a setting: the provider stand-in.
        var galrotro = new OzC_GalrotroClient { Name = Galrotro };
        FillAsTheFormDoes(galrotro.Config);
        galrotro.Conf_C_GalrotroClient.GalrotroConfig.ApiUrl = providerUrl;
        galrotro.Conf_C_GalrotroClient.GalrotroConfig.Username = "gruser";
        galrotro.Conf_C_GalrotroClient.GalrotroConfig.Password = "grpass";

        // The program talking to itself over OZX: an OZX client connection logs in to the OZX service as the OZX user.
        OzC_HttpUser ozxSender = HttpUser(OzxSender);
        var ozxUser = new OzC_NetworkUserOZX { Username = "smstest_ozx" };
        ozxUser.CreateNewID();
        ozxUser.Password = Password;
        var ozxClient = new OzC_OZXClient { Name = "smstest_ozxclient" };
        ozxClient.Conf_C_OZXClient.TcpClientConfig.RemoteHost = "127.0.0.1";
        ozxClient.Conf_C_OZXClient.Username = "smstest_ozx";
        ozxClient.Conf_C_OZXClient.Password = Password;
        var ozxService = new OzSrv_OZX { Name = "smstest_ozxservice" };
        Save(Path.Combine("Communication", "Servers", "Srv__" + CyneTraStrings.ToFileName(ozxService.ID)), ozxService);

        foreach (OzC c in new OzC[] { testerUser, loopbackUser, smppUser, providerUser, tester, loopback, smpp, galrotro, ozxSender, ozxUser, ozxClient })
        {
            Save(Path.Combine("Communication", "Connections", "C__" + CyneTraStrings.ToFileName(c.ID)), c);
            Queues.Add(Path.Combine(ZenbeNex.DataDir, "Communication", "Queues", c.ID));
        }

        // What an administrator sets up on the routing page: each user's messages go out through
        // its connection, and what the loopback returns goes to its user.
        OzRoutingRule[] routes = new[]
        {
            new OzRoutingRule("out_" + TesterUser, testerUser, tester, OzRoutingAction.Move, false, false),
            new OzRoutingRule("out_" + LoopbackUser, loopbackUser, loopback, OzRoutingAction.Move, false, false),
            new OzRoutingRule("in_" + LoopbackUser, loopback, loopbackUser, OzRoutingAction.Move, false, false),
            new OzRoutingRule("out_" + SmppUser, smppUser, smpp, OzRoutingAction.Move, false, false),
            new OzRoutingRule("out_" + ProviderUser, providerUser, galrotro, OzRoutingAction.Move, false, false),
            new OzRoutingRule("in_" + ProviderUser, galrotro, providerUser, OzRoutingAction.Move, false, false),
            new OzRoutingRule("out_" + OzxSender, ozxSender, ozxClient, OzRoutingAction.Move, false, false),
            new OzRoutingRule("out_smstest_ozx", ozxUser, tester, OzRoutingAction.Move, false, false),
        };
        foreach (OzRoutingRule r in routes)
            Save(Path.Combine("Communication", "Routing", "Route__" + CyneTraStrings.ToFileName(r.ID)), r);

        // The routing table loads in the order kept in Order_Route_, the routes it does not name
        // last. A used data folder keeps the inbound route (any SMS connection to the user) of each
        // user added before, at the top; so the seeded routes are named first.
        string routing = Path.Combine(ZenbeNex.DataDir, "Communication", "Routing");
        string order = Path.Combine(routing, "Order_Route_");
        File.WriteAllLines(order, routes.Select(r => r.ID).Concat(File.Exists(order) ? File.ReadAllLines(order) : new string[0]).ToList());
        foreach (string file in Directory.GetFiles(routing).Where(f => File.ReadAllText(f).Contains("&lt;Name&gt;out_sms&lt;/Name&gt;")))
        {
            PutAside[file] = File.ReadAllBytes(file);
            File.Delete(file);
        }
        // The Modbus Gateway app makes the same kind of default routes (defout_mod from any user).
        foreach (string app in new[] { "SMSGateway", "ModbusGateway" })
            if (!File.Exists(Path.Combine(ZenbeNex.DataDir, "Config", app, "setting__General setting")))
                Save(Path.Combine("Config", app, "setting__General setting"), new OzConf_SMSGwSettings { ID = "General setting", FirstLaunch = false });
    }

    /// <summary>
    /// Moves the named route to the top of the routing table with its up arrow on the Control
    /// Panel's routes page, as an administrator does: the SMS Gateway app puts the inbound route
    /// of each user added while the program runs (any SMS connection to that user) at the top.
    /// </summary>
    public static async Task MoveRouteToTop(ServerFixture server, string route)
    {
        const string page = "Control%20Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes";
        for (int i = 0; i < 50; i++)
        {
            using HttpClient admin = ServerFixture.NewBrowser();
            await server.GetAsync("", admin);
            await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
            string html = await (await server.GetAsync(page, admin)).Content.ReadAsStringAsync();
            Match row = Regex.Match(html, "data-title='Index'>(\\d+)\\.</td><td[^>]*data-title='Route name'>(?:(?!</tr>).)*?>" + Regex.Escape(route) +
                "</label>(?:(?!</tr>).)*?data-title='Order'>(?:(?!</tr>).)*?clientAction\\('(gpc\\d+)'", RegexOptions.Singleline);
            Assert.True(row.Success, route + " is not on the routes page");
            if (row.Groups[1].Value == "1")
                return;
            await ServerFixture.PostFormAsync(admin, page, new() { ["mode"] = "AjaxUpdate", ["id"] = row.Groups[2].Value, ["ca"] = "OnClick", ["browsertabid"] = "T1" });
        }
    }

    /// <summary>
    /// Takes the connections, their message queues and the routes out of the store again.
    /// </summary>
    public static void Remove()
    {
        foreach (string file in Files)
            File.Delete(file);
        foreach (string queue in Queues.Where(Directory.Exists))
            Directory.Delete(queue, true);
        foreach (var aside in PutAside)
            File.WriteAllBytes(aside.Key, aside.Value);
        Files.Clear();
        Queues.Clear();
        PutAside.Clear();
    }

    /// <summary>
    /// The configuration form gives each of its sub-settings (SMPP ESM class, data coding, user
    /// data, priority ...) that is still empty a default instance when it is saved.
    /// </summary>
    static void FillAsTheFormDoes(object config)
    {
        foreach (var p in config.GetType().GetProperties())
        {
            if (p.GetCustomAttributes(typeof(OzA_Form), true).Length == 0 || !p.CanWrite || p.GetIndexParameters().Length > 0)
                continue;
            if (p.PropertyType == typeof(string) || !p.PropertyType.IsClass || p.PropertyType.IsAbstract || p.PropertyType.GetConstructor(Type.EmptyTypes) == null)
                continue;
            object value = p.GetValue(config);
            if (value == null)
                p.SetValue(config, value = Activator.CreateInstance(p.PropertyType));
            if (value is OzConf)
                FillAsTheFormDoes(value);
        }
    }

    static OzC_HttpUser HttpUser(string name)
    {
        var user = new OzC_HttpUser { Username = name };
        user.ID = user.NameAtDomain;
        user.InitPowers();
        user.Password = Password;
        return user;
    }

    static void Save(string relativePath, object item)
    {
        string path = Path.Combine(ZenbeNex.DataDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, OzSerialize.Serialize_Env_ToBytes(item));
        Files.Add(path);
    }
}

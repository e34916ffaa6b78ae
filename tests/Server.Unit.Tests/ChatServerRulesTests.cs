/*
 * Tests for chat features in two classes. ChatServerRulesTests checks that an RSA-encrypted
 * message opens only with its own private key and that removing an uploaded file deletes only the
 * file of that name. It also checks that the chat home page can be disposed while a dialog is
 * open. ChatRelayRoutingTests covers the station acting as its own relay, with private handlers
 * reached through reflection. These tests work on program-wide singletons and put back in finally
 * the records and handlers they change.
 */
using System;
using System.Collections.Generic;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class ChatServerRulesTests
{
    [Fact]
    public void AnEncryptedChatMessageOpensWithItsOwnKeyOnly()
    {
        // A new key pair. The message is encrypted with its public half.
        var keys = new OzRSAKeys(true, 1024);
        string crypted = OzRSAEncrypt.EncryptLarge(keys.PublicKey, "hello bob", System.Text.Encoding.UTF8);

        // Keys rebuilt from the private key alone open the text. Convert.FromBase64String is
        // passed as the decoder of the encrypted string.
        Assert.True(OzRSAEncrypt.DecryptLarge(new OzRSAKeys(keys.PrivateKey), crypted, out string text, out _, Convert.FromBase64String));
        Assert.Equal("hello bob", text);

        bool opened;
        // A different, freshly made pair must fail to open it. A false result, an exception or
        // other text all count as not opened.
        try { opened = OzRSAEncrypt.DecryptLarge(new OzRSAKeys(true, 1024), crypted, out text, out _, Convert.FromBase64String) && text == "hello bob"; }
        catch (Exception) { opened = false; }
        Assert.False(opened);
    }

    [Fact]
    public void DeletingAnUploadedFileLeavesTheFilesWhoseNamesEndLikeIt()
    {
        // A uniquely named folder under the upload directory keeps runs from meeting each other's
        // files.
        string dir = System.IO.Path.Combine(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory, "conv" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        try
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "a.txt"), "a");
            // "data.txt" ends with "a.txt". The test expects the removal to delete only the exact
            // name.
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "data.txt"), "data");
            var uploaded = new OzUploadedFileManager();
            var file = new OzUploadedFile("a.txt", DateTime.Now, "1 B");
            uploaded.Add(file);

            uploaded.Remove(file);

            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(dir, "a.txt")));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dir, "data.txt")));
        }
        finally
        {
            System.IO.Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void TheChatClientHomePageClosesWhileAContextMenuDialogIsOpen()
    {
        var home = new Page_ChatClient_Home();
        typeof(Page_ChatClient_Home).GetMethod("showDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(home, new object[] { new OzGPC_Dialog() });

        home.Dispose();

        Assert.True(home.IsDisposed);
    }
}

/// <summary>
/// The station as its own relay: the local chat service's records in the Chat DNS cache and data
/// the station addresses to itself (172's OzLocalStation) reaching its chat client.
/// </summary>
public class ChatRelayRoutingTests
{
    // Connects on the caller's thread: no background job runner runs in the test process.
    class LocalChatService : OzSrvChat
    {
        protected override bool isConnectOnThread() => false;
    }

    [Fact]
    public void TheLocalChatServiceIsItsStationsHomeRelayWithoutAnOutsideLookup()
    {
        string me = OzFeatureMyComputer.StationID;
        // Both the bare and the station-qualified records are cleared, so the lookup cannot be
        // answered by an earlier entry.
        OzChatDNSClient.Instance.ClearDNSRecord("localhost");
        OzChatDNSClient.Instance.ClearDNSRecord("localhost@" + me);
        var srv = new LocalChatService { Name = "localhost" };
        srv.Config.ProvidesDomainService = false;
        try
        {
            srv.Connect();

            var home = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + me, true);
            Assert.NotNull(home);
            // The home relay is this station itself, reached at the configured P2P listener port.
            Assert.Equal(me, home.RelayStationID);
            Assert.EndsWith(":" + OzFeatureP2PTransport.GetConfiguredP2PListenerPort(), home.RelayEndpoint);
        }
        finally
        {
            OzChatDNSClient.Instance.ClearDNSRecord("localhost");
            OzChatDNSClient.Instance.ClearDNSRecord("localhost@" + me);
        }
    }

    [Fact]
    public void TheOwnRelaysAnswerReachesTheChatClientOfTheStation()
    {
        string me = OzFeatureMyComputer.StationID;
        OzFeatureP2P.S2S_Layer = OzLocalStation.Instance;
        OzChatClient.Instance.Start();
        var registered = new List<OzP2PRemoteStation>();
        EventHandler<OzEventArgs<OzP2PRemoteStation>> onRegistered = (s, e) => registered.Add(e.Item);
        OzChatClient.Instance.OnRelayRegistrationSuccess += onRegistered;
        try
        {
            // A Registered answer with an empty domain list.
            var answer = new OzPDU_U2U_StationRegistrationInRelay_Response(OzRegistrationType.Registered, new string[0]);
            // The answer goes from the relay controller to the chat client, both on this station.
            // The assertion right after the call expects the event to have fired by the time it
            // returns.
            OzChatClient.Instance.MasterSendMessage(null, OzFeatureEncryption.RSAKey.PublicKey,
                "RelayController@localhost@" + me, "ChatClient@localhost@" + me, answer);
        }
        finally
        {
            OzChatClient.Instance.OnRelayRegistrationSuccess -= onRegistered;
        }

        Assert.Single(registered);
    }

    [Fact]
    public void ARefusedRelayRegistrationDropsItsDomainsEvenWhenTheRelayListsAnUnknownOne()
    {
        var domain = new OzChatDomain("10.0.0.7");
        var relay = new OzP2PRemoteStation(domain.DNSRecord.RelayStationID) { PublicKey = domain.DNSRecord.RelayPublicKey };
        // The relay lists only a domain no local domain has, yet the refusal must still reset this
        // domain.
        relay.ServicedDomainsCopy = new List<string> { "unknown.example" };
        domain.handleRelayConnectionEstablished(relay);
        OzChatDomainManager.Instance.Add(domain);
        try
        {
            // The private failure handler is called directly. The domain must fall back to
            // Registering.
            typeof(OzChatDomainManager).GetMethod("ChatClient_OnRelayRegistrationFailed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(OzChatDomainManager.Instance, new object[] { null, new OzEventArgs<OzP2PRemoteStation>(relay) });

            Assert.Equal(OzRegistrationType.Registering, domain.RelayRegistrationState);
        }
        finally
        {
            OzChatDomainManager.Instance.Remove(domain);
        }
    }
}

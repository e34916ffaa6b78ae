/*
 * Checks that switching the chat network to TCP mode opens a TLS listener that answers another
 * station's welcome. The test waits for the server to answer, saves the stored chat configuration
 * bytes, kills the whole server process tree, writes a TCP-mode configuration listening on 9530
 * and restarts the server. It then connects with retries, completes a TLS handshake, sends a
 * welcome frame and reads two frames back. It expects a welcome and an acknowledgement of its own
 * welcome. The finally block puts the saved bytes back, or deletes the file if none existed.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Ozeki;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The chat network's P2P transport (006) as an administrator turns it on: Communication TCP in the
/// "Chat" settings, a restart, then another station connects to port 9530.
/// </summary>
[Collection("Server")]
public class P2PTransportTests
{
    private readonly ServerFixture _server;

    public P2PTransportTests(ServerFixture server)
    {
        _server = server;
    }

    /// <summary>
    /// Reads one frame byte by byte. Byte 3 ends it, as the welcome written below is ended.
    /// ReadByte's -1 at end of stream and a zero byte also stop the loop, since both fail the &gt;
    /// 0 test. The bytes before the terminator are decoded as UTF-8.
    /// </summary>
    static string ReadFrame(SslStream ssl)
    {
        var bytes = new List<byte>();
        int b;
        while ((b = ssl.ReadByte()) > 0 && b != 3) bytes.Add((byte)b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    [Fact]
    public async Task InTcpModeAStationConnectingOverTlsGetsTheWelcomeAndItsAck()
    {
        await _server.GetAsync("");
        string path = Path.Combine(ZenbeNex.DataDir, "Config", "System", "Conf_" + OzConf_Chat.ConfigID);
        // Null when no chat configuration was stored, which the finally block takes as "delete the
        // file" instead of "restore it".
        byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
        _server.Process.Kill(entireProcessTree: true);
        _server.Process.WaitForExit();
        try
        {
            var chat = new OzConf_Chat { ID = OzConf_Chat.ConfigID, OperationMode = OzChatNetworkMode.TcpBased };
            chat.ServerConfig.ListenPort = 9530;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, OzSerialize.Serialize_Env_ToBytes(chat));
            _server.Start();
            await _server.GetAsync("");

            using var tcp = new TcpClient();
            // Retries every 500 ms while the restarted server is not yet listening. Once i reaches
            // 120 the exception filter no longer matches, so the next failure propagates and fails
            // the test.
            for (int i = 0; !tcp.Connected; i++)
            {
                try { await tcp.ConnectAsync("127.0.0.1", 9530); }
                catch (SocketException) when (i < 120) { await Task.Delay(500); }
            }
            // The validation callback accepts whatever certificate is presented, because the test
            // only asserts that one was sent.
            using var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true);
            ssl.ReadTimeout = 60000;
            await ssl.AuthenticateAsClientAsync("127.0.0.1");
            Assert.NotNull(ssl.RemoteCertificate);

            var welcome = new OzPDU_S2S_Welcome("remote.test.station") { Priority = 5 };
            ssl.Write(Encoding.UTF8.GetBytes(welcome.Encode()).Append((byte)3).ToArray());
            ssl.Flush();

            // Both answers are read before any check, so the welcome and the acknowledgement may
            // arrive in either order.
            var answers = new List<OzPDU_S2S> { OzPDU_S2S.Decode(ReadFrame(ssl), out _), OzPDU_S2S.Decode(ReadFrame(ssl), out _) };
            Assert.Contains(answers, p => p is OzPDU_S2S_Welcome);
            var ack = Assert.Single(answers.OfType<OzPDU_S2S_WelcomeAck>());
            // The acknowledgement must cite the welcome PDU it answers and echo the station ID the
            // test sent.
            Assert.Equal((welcome.ID, "remote.test.station"), (ack.ReferencedPduID, ack.YourStationID));
            Assert.False(string.IsNullOrEmpty(ack.MyPublicKey));
        }
        finally
        {
            if (before != null) File.WriteAllBytes(path, before);
            else File.Delete(path);
        }
    }
}

using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Protocol discovery on a serial port: the discovery layer above a port collects what the device
/// sends until a registered protocol recognises it, then puts that protocol above itself.
/// </summary>
public class SerialPortDiscoveryTests
{
    // A port whose device side the test plays.
    class DevicePort : OzSerialPortVirtual
    {
        public DevicePort() : base(new OzConfigOfSerialPort("/dev/ttyTEST")) { }
        public void DeviceSends(string text) => PerformDataReceivedOnThread(new OzPDUString(text));
    }

    static (DevicePort port, List<OzP> discovered) PortWithDiscovery()
    {
        var port = new DevicePort();
        var discovery = new OzP_PortDiscovery();
        port.AddLayerAbove(discovery);
        var discovered = new List<OzP>();
        discovery.OnProtocolDiscovered += (s, e) => discovered.Add(e.Item);
        return (port, discovered);
    }

    [Fact]
    public void ArduinoLinkSetupSplitOverTwoReadsIsRecognisedAndItsStackPutAboveTheDiscovery()
    {
        OzP_PortDiscovery.RegisterProtocols(OzPortProtocolArduino.IsArduinoProtocol, OzPortProtocolArduino.Create);
        var (port, discovered) = PortWithDiscovery();

        port.DeviceSends("c=link");
        Assert.Empty(discovered);
        port.DeviceSends("setup&t=1\n");

        OzP stack = Assert.Single(discovered);
        Assert.IsType<OzPortProtocolArduino>(stack);
        // The stack's own lowest layer now sits on the discovery layer.
        Assert.NotNull(port.LayerAbove.LayerAbove);
    }

    /// <summary>
    /// A port found on the system is made as the port manager makes it; its log lines carry its own
    /// name, not the default config's "/dev/ttyUSB0".
    /// </summary>
    [Fact]
    public void ANewPortLogsUnderItsOwnName()
    {
        string name = "/dev/ttyUSB" + Guid.NewGuid().ToString("N")[..8];
        var port = OzSerialPortFactory.CreateSerialInstance(new OzConfigOfSerialPort(name));

        Assert.Equal(name, port.LogSource.Name);
    }

    /// <summary>
    /// A TCP serial port that is disconnected closes its listening socket, so the port takes no
    /// more clients and can be bound again.
    /// </summary>
    [Fact]
    public void ADisconnectedTcpSerialPortStopsListening()
    {
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int listenPort = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        OzFeatureBackground.Instance.Start();
        var tcpPort = new OzSerialPortTCPServer();
        tcpPort.Configuration.ListenPort = listenPort;
        Assert.True(tcpPort.ConnectAndWait());
        AppConnectionTests.WaitFor(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", listenPort).Dispose(); return true; } catch { return false; } });

        tcpPort.Disconnect();

        Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", listenPort));
    }

    /// <summary>A port listed by its display name opens the device path in its parentheses.</summary>
    [Fact]
    public void APortNamedWithItsDevicePathOpensThatPath()
    {
        Assert.Equal("/dev/ttyUSB4", OzSerialPortList.extractPortName("USB Serial Port (/dev/ttyUSB4)"));
    }

    [Fact]
    public void TextNoRegisteredProtocolKnowsInstallsNothing()
    {
        OzP_PortDiscovery.RegisterProtocols(OzPortProtocolArduino.IsArduinoProtocol, OzPortProtocolArduino.Create);
        var (port, discovered) = PortWithDiscovery();

        port.DeviceSends("AT+CGMI\r\nOK\r\n");

        Assert.Empty(discovered);
        Assert.Null(port.LayerAbove.LayerAbove);
    }

    // Control Panel > Serial ports > Create new Serial port showed nothing and logged "Cannot
    // dynamically create an instance of type 'Ozeki.IOzSerialPort'": it offers the kinds of port.
    [Fact]
    public void CreateNewSerialPortOffersTheKindsOfPort()
    {
        var admin = (OzGPC_GWF<OzP>)OzPortManager.Instance.Admin(new OzPortDescription(), OzAdminType.GridWithForm);

        admin.CallAddButton_Click(null);

        var shown = Assert.IsType<OzGPC_Container>(admin.FormContainer.Content);
        Assert.IsType<OzGPC_EntityTypeSelector_Serial>(shown.Content);
        admin.Dispose();
    }
}

using System.Text;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Modbus serial frames from the line: an RTU frame goes up without its CRC-16 when the CRC is
/// right, an ASCII frame (":" hex, LRC, CRLF) goes up as its bytes when the LRC is right; a frame
/// with a wrong check is dropped; a Modbus TCP connection connects to its gateway; a relay device
/// on it sends its on and off commands when told "on" and "off"; a temperature sensor told
/// "readtemp" reads its input register in a Modbus TCP frame and answers with the reply frame, a DHT
/// sensor answers a temperature below zero as negative; each
/// Modbus TCP connection keeps its own devices; the connection's details page offers the Devices
/// tab where its devices are added.
/// </summary>
public class ModbusRulesTests
{
    class Rtu : OzP_ModbusRTU
    {
        public (PDUReceivedResultType, byte[]) Receive(byte[] bytes)
        {
            object data = new OzPDU(bytes);
            var result = ProcessDataReceivedFromLayerBelow(ref data);
            return (result, ((OzPDU)data).Bytes);
        }
    }

    class Ascii : OzP_ModbusASCII
    {
        public (PDUReceivedResultType, byte[]) Receive(string text)
        {
            object data = new OzPDU(Encoding.ASCII.GetBytes(text));
            var result = ProcessDataReceivedFromLayerBelow(ref data);
            return (result, ((OzPDU)data).Bytes);
        }
    }

    static readonly byte[] WriteCoilOn = { 0x01, 0x05, 0x00, 0x00, 0xFF, 0x00 };

    static System.Net.Sockets.TcpListener StartGateway()
    {
        var gateway = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        gateway.Start();
        return gateway;
    }

    // A Modbus TCP connection whose TCP client goes to the gateway.
    static OzC_ModbusConn_TCP ModbusTcpTo(System.Net.Sockets.TcpListener gateway, string name)
    {
        var modbus = new OzC_ModbusConn_TCP { Name = name };
        var tcp = modbus.ConfigOfCModbusConnTCP.ProtocolStackConfig.TCPClientConfig;
        tcp.RemoteHost = "127.0.0.1";
        tcp.RemotePort = ((System.Net.IPEndPoint)gateway.LocalEndpoint).Port;
        return modbus;
    }

    // One Modbus TCP request frame: the 6-byte header and 6 bytes of request.
    static byte[] ReadRequest(System.IO.Stream slave)
    {
        var request = new byte[12];
        for (int n = 0; n < request.Length; ) n += slave.Read(request, n, request.Length - n);
        return request;
    }

    [Fact]
    public void RtuFrameWithItsCrcGoesUpWithoutItAndAWrongCrcIsDropped()
    {
        var (result, up) = new Rtu().Receive(WriteCoilOn.Concat(new byte[] { 0x8C, 0x3A }).ToArray());
        Assert.Equal(PDUReceivedResultType.SendToLayerAbove, result);
        Assert.Equal(WriteCoilOn, up);

        Assert.Equal(PDUReceivedResultType.DoNothing, new Rtu().Receive(WriteCoilOn.Concat(new byte[] { 0x8C, 0x3B }).ToArray()).Item1);
    }

    [Fact]
    public void AsciiFrameWithItsLrcGoesUpAsBytesAndAWrongLrcIsDropped()
    {
        var (result, up) = new Ascii().Receive(":01050000FF00FB\r\n");
        Assert.Equal(PDUReceivedResultType.SendToLayerAbove, result);
        Assert.Equal(WriteCoilOn, up);

        Assert.Equal(PDUReceivedResultType.DoNothing, new Ascii().Receive(":01050000FF00FA\r\n").Item1);
    }

    [Fact]
    public void ModbusTcpConnectionConnectsToItsGateway()
    {
        var gateway = StartGateway();
        var accepted = gateway.AcceptTcpClientAsync();
        OzFeatureBackground.Instance.Start();
        var modbus = ModbusTcpTo(gateway, "modbustcp");
        try
        {
            modbus.Start();
            modbus.Connect();

            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);
            Assert.True(accepted.Wait(5000));
        }
        finally
        {
            modbus.Disconnect();
            gateway.Stop();
        }
    }
    // The Any Modbus connection, where the Modbus Gateway routes what its users send, hands the
    // message to a connected Modbus line.
    [Fact]
    public void AnyModbusConnectionSendsToAConnectedModbusLine()
    {
        var gateway = StartGateway();
        OzFeatureBackground.Instance.Start();
        var modbus = ModbusTcpTo(gateway, "modbusany");
        try
        {
            modbus.Start();
            modbus.Connect();
            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);

            Assert.Same(modbus, new OzC_AnyModbusConnection().selectPreferedDestination(new OzC[] { modbus }));
        }
        finally
        {
            modbus.Disconnect();
            gateway.Stop();
        }
    }

    [Fact]
    public void RelayOnAModbusTcpConnectionSendsItsOnAndOffCommandsWhenTold()
    {
        var gateway = StartGateway();
        var accepted = gateway.AcceptTcpClientAsync();
        OzFeatureBackground.Instance.Start();
        var modbus = ModbusTcpTo(gateway, "modbusrelay" + Random.Shared.Next(100000));
        var relay = new OzDeviceModbus_Relay { Name = "relay" + Random.Shared.Next(100000) };
        try
        {
            modbus.Start();
            modbus.Connect();
            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);
            relay.Start();
            ((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager.AddConnection(relay);
            relay.Address = "1";
            AppConnectionTests.WaitFor(() => relay.ConnectionState == OzConnectionState.Connected);

            Assert.Equal(OzProcResult.Processed, relay.In(new OzMessageDeliveryTask(new OzMessage("admin@localhost", relay.ID, "on"))));

            // Slave 1, write single register 1 with the relay's "open" action (1) in the high byte.
            var slave = accepted.Result.GetStream();
            slave.ReadTimeout = 10000;
            var request = ReadRequest(slave);
            Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x01, 0x00 }, request[6..]);

            // The next command goes out once the first is reported sent: "off" (action 2).
            relay.In(new OzMessageDeliveryTask(new OzMessage("admin@localhost", relay.ID, "off")));
            request = ReadRequest(slave);
            Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x02, 0x00 }, request[6..]);
        }
        finally
        {
            ((OzProtocolStack_Modbus)modbus.Protocol)?.DeviceManager.RemoveConnection(relay);
            modbus.Disconnect();
            gateway.Stop();
        }
    }

    // Output 1 of the help's "getDigitOut,1" is coil 0, the coil "setDigitOut,1,on" switches.
    [Fact]
    public void IOModuleToldGetDigitOutOneReadsTheCoilItsSetCommandSwitches()
    {
        var gateway = StartGateway();
        var accepted = gateway.AcceptTcpClientAsync();
        OzFeatureBackground.Instance.Start();
        var modbus = ModbusTcpTo(gateway, "modbusio" + Random.Shared.Next(100000));
        var io = new OzDeviceModbus_IOModule { Name = "io" + Random.Shared.Next(100000) };
        try
        {
            modbus.Start();
            modbus.Connect();
            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);
            io.Start();
            ((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager.AddConnection(io);
            io.Address = "1";
            AppConnectionTests.WaitFor(() => io.ConnectionState == OzConnectionState.Connected);

            Assert.Equal(OzProcResult.Processed, io.In(new OzMessageDeliveryTask(new OzMessage("admin@localhost", io.ID, "getDigitOut,1"))));

            // Slave 1, read coils (1) from coil 0, one coil.
            var slave = accepted.Result.GetStream();
            slave.ReadTimeout = 10000;
            var request = ReadRequest(slave);
            Assert.Equal(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0x01 }, request[6..]);
        }
        finally
        {
            ((OzProtocolStack_Modbus)modbus.Protocol)?.DeviceManager.RemoveConnection(io);
            modbus.Disconnect();
            gateway.Stop();
        }
    }

    [Fact]
    public void ADeviceOfATypeNoOneKnowsIsNotCreated()
    {
        var gateway = StartGateway();
        OzFeatureBackground.Instance.Start();
        var modbus = ModbusTcpTo(gateway, "modbusunknown" + Random.Shared.Next(100000));
        OzConnectionManager.Instance.Add(modbus);
        try
        {
            modbus.Start();
            modbus.Connect();
            Assert.Null(((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager.CreateDevice("NoSuchDevice", "7", "nosuch"));
        }
        finally
        {
            modbus.Disconnect();
            OzConnectionManager.Instance.Remove(modbus);
            gateway.Stop();
        }
    }

    [Fact]
    public void TemperatureSensorToldReadtempReadsInputRegisterOneAndAnswersWithTheReplyFrame()
    {
        var gateway = StartGateway();
        var accepted = gateway.AcceptTcpClientAsync();
        var modbus = ModbusTcpTo(gateway, "modbustemp" + Random.Shared.Next(100000));
        var sensor = new OzDeviceModbus_TempSensorWithOffset { Name = "temp" + Random.Shared.Next(100000) };
        var phone = AppConnectionTests.RouteThrough(sensor);
        try
        {
            modbus.Start();
            modbus.Connect();
            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);
            ((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager.AddConnection(sensor);
            sensor.Address = "1";

            AppConnectionTests.Send(phone, "readtemp");

            // Slave 1, read input registers (4) from register 1, one register; the slave answers 23.45 (0x0929).
            var slave = accepted.Result.GetStream();
            slave.ReadTimeout = 10000;
            var request = ReadRequest(slave);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x06, 0x01, 0x04, 0x00, 0x01, 0x00, 0x01 }, request[2..]);
            slave.Write(request[..2].Concat(new byte[] { 0x00, 0x00, 0x00, 0x05, 0x01, 0x04, 0x02, 0x09, 0x29 }).ToArray());

            AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
            Assert.Equal("0104020929", phone.Got[0].Text);
        }
        finally
        {
            ((OzProtocolStack_Modbus)modbus.Protocol)?.DeviceManager.RemoveConnection(sensor);
            modbus.Disconnect();
            gateway.Stop();
        }
    }

    [Fact]
    public void DhtSensorToldReadtempAnswersATemperatureBelowZero()
    {
        var gateway = StartGateway();
        var accepted = gateway.AcceptTcpClientAsync();
        var modbus = ModbusTcpTo(gateway, "modbusdht" + Random.Shared.Next(100000));
        var sensor = new OzDeviceModbus_TempAndHumidySensor { Name = "dht" + Random.Shared.Next(100000) };
        var phone = AppConnectionTests.RouteThrough(sensor);
        try
        {
            modbus.Start();
            modbus.Connect();
            AppConnectionTests.WaitFor(() => modbus.ConnectionState == OzConnectionState.Connected);
            ((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager.AddConnection(sensor);
            sensor.Address = "1";

            AppConnectionTests.Send(phone, "readtemp");

            // The slave answers -10.0 degrees: the signed register value -100 (0xFF9C).
            var slave = accepted.Result.GetStream();
            slave.ReadTimeout = 10000;
            var request = ReadRequest(slave);
            slave.Write(request[..2].Concat(new byte[] { 0x00, 0x00, 0x00, 0x05, 0x01, 0x04, 0x02, 0xFF, 0x9C }).ToArray());

            AppConnectionTests.WaitFor(() => phone.Got.Count > 0);
            Assert.Equal("-10", phone.Got[0].Text);
        }
        finally
        {
            ((OzProtocolStack_Modbus)modbus.Protocol)?.DeviceManager.RemoveConnection(sensor);
            modbus.Disconnect();
            gateway.Stop();
        }
    }

    // A reply frame goes to the device with its slave address among the connection's devices, so
    // a device added on one Modbus TCP connection must not turn up on another.
    [Fact]
    public void EachModbusTcpConnectionKeepsItsOwnDevices()
    {
        var lines = new[] { "modbusone", "modbustwo" }.Select(n => new OzC_ModbusConn_TCP { Name = n }).ToArray();
        var relay = new OzDeviceModbus_Relay { Name = "relay" + Random.Shared.Next(100000) };
        OzDeviceManager Devices(OzC_ModbusConn_TCP modbus)
        {
            modbus.ConfigOfCModbusConnTCP.ProtocolStackConfig.TCPClientConfig.RemoteHost = "127.0.0.1";
            modbus.Start();
            modbus.Connect();
            return ((OzProtocolStack_Modbus)modbus.Protocol).DeviceManager;
        }
        try
        {
            Devices(lines[0]).AddConnection(relay);
            Assert.DoesNotContain(relay.ID, Devices(lines[1]).GetDevices().Select(d => d.ID));
        }
        finally
        {
            ((OzProtocolStack_Modbus)lines[0].Protocol)?.DeviceManager.RemoveConnection(relay);
            foreach (var modbus in lines) modbus.Disconnect();
        }
    }

    [Fact]
    public void ModbusConnectionsDetailsPageOffersItsDevicesTab()
    {
        var modbus = new OzC_ModbusConn_TCP { Name = "modbustabs" + Random.Shared.Next(100000) };
        modbus.Start();
        var r = new OzHttpRequestParams(null, null, new OzHttpSession("session1"), new Dictionary<string, string>(), new OzHttpResp(), null);

        var tabs = Assert.IsType<OzGPC_TabControl>(new OzGPC_EntityDetails(r, modbus).RightPanel.Content);
        Assert.Contains(Enumerable.Range(0, tabs.TabItems.Count), i => tabs.GetTabContent(i) is Page_ModbusDeviceList);
    }

    // Modbus Gateway > Modbus connections > a connection > Uninstall asks before it removes the
    // connection, naming it as it is named.
    [Fact]
    public void TheUninstallQuestionNamesAConnectionWhoseNameHasAnApostrophe()
    {
        var app = OzAppModbusGw.Instance;
        app.CreatePages();
        try
        {
            app.RegisterDriverMenuitem(new OzC_ModbusConn_TCP { Name = "Bob's meter" });
            var menu = (OzGSN)typeof(OzAppModbusGw).GetField("_modbusConnectionsMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app);
            var uninstall = menu.Children.Single(x => x.Name.EndsWith("/Uninstall"));
            Assert.Equal("onclick=\"return confirm('Are you sure you wish to uninstall Bob\\u0027s meter?')\"", uninstall.OnClickJS);
        }
        finally
        {
            OzSiteMap.Instance.RemoveChild(app.AppSitemap);
        }
    }
}

using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// A serial GPS receiver: port discovery recognises its NMEA sentences, puts the GPS protocol
/// above the port and lists a GPS connection that shows the position of the $GPGGA fixes.
/// </summary>
[Collection("Connection manager")]
public class GpsTests
{
    class DevicePort : OzSerialPortVirtual
    {
        public DevicePort(string name) : base(new OzConfigOfSerialPort(name)) { }
        public void DeviceSends(string text) => PerformDataReceivedOnThread(new OzPDUString(text));
    }

    [Fact]
    public void NmeaFromAPortIsDiscoveredAndTheGpsConnectionShowsTheFixPosition()
    {
        OzFeatureBackground.Instance.Start();
        OzFeatureGPS.registerSerialPortocol();
        var port = new DevicePort("/dev/ttyGPS" + Random.Shared.Next(1000));
        var discovery = new OzP_PortDiscovery();
        port.AddLayerAbove(discovery);
        var discovered = new List<OzP>();
        discovery.OnProtocolDiscovered += (s, e) => discovered.Add(e.Item);
        // The port opens and its discovery layer waits for what the device sends.
        port.Connect();
        for (int i = 0; i < 100 && discovery.IsDisconnected; i++) Thread.Sleep(100);

        port.DeviceSends("\u0003garbage$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n");
        port.DeviceSends("$GPGGA,123519,4807.038,S,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*47\r\n$GPGSA,A,3");

        // The port hands data up and the GPS protocol connects on their threads; then the protocol
        // gets what the discovery collected.
        OzC_GPS gps = null;
        for (int i = 0; i < 100 && gps?.CurrentPosition == null; i++)
        {
            Thread.Sleep(100);
            gps = OzConnectionManager.Instance.FirstOrDefault(c => c.Name == "GPS_" + port.Name) as OzC_GPS;
        }
        Assert.IsType<OzP_GPS>(Assert.Single(discovered));
        Assert.NotNull(gps?.CurrentPosition);
        Assert.Equal(-48.1173, gps.CurrentPosition.Latitude, 4);
        Assert.Equal(-11.516667, gps.CurrentPosition.Longitude, 4);
        Assert.Equal(8, gps.CurrentPosition.NumberOfSats);
        Assert.Equal(545.4, gps.CurrentPosition.Altitude, 3);
    }
}

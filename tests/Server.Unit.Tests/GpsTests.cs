using System.Diagnostics;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// A serial GPS receiver, played by the far end of a socat pseudo-terminal pair: port discovery
/// recognises its NMEA sentences, puts the GPS protocol above the port and lists a GPS connection
/// that shows the position of the $GPGGA fixes.
/// </summary>
[Collection("Connection manager")]
public class GpsTests
{
    [Fact]
    public void NmeaFromAPortIsDiscoveredAndTheGpsConnectionShowsTheFixPosition()
    {
        string name = "/tmp/ttyGPS" + Random.Shared.Next(1000, 10000), peer = name + "peer";
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={name} pty,raw,echo=0,link={peer}");
        try
        {
            for (int i = 0; i < 50 && !(File.Exists(name) && File.Exists(peer)); i++) Thread.Sleep(100);
            OzFeatureBackground.Instance.Start();
            OzFeatureGPS.registerSerialPortocol();
            var port = OzSerialPortFactory.CreateSerialInstance(new OzConfigOfSerialPort(name) { BaudRate = 9600 });
            var discovery = new OzP_PortDiscovery();
            port.AddLayerAbove(discovery);
            var discovered = new List<OzP>();
            discovery.OnProtocolDiscovered += (s, e) => discovered.Add(e.Item);
            // The port opens and its discovery layer waits for what the device sends.
            port.Connect();
            for (int i = 0; i < 100 && discovery.IsDisconnected; i++) Thread.Sleep(100);

            using (var device = new FileStream(peer, FileMode.Open, FileAccess.Write))
            {
                device.Write("\u0003garbage$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n"u8);
                device.Write("$GPGGA,123519,4807.038,S,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*47\r\n$GPGSA,A,3"u8);
            }

            // The GPS protocol connects in the background; then it gets what the discovery collected.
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
            port.Disconnect();
        }
        finally
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }

    class Nmea : OzP_NMEA0183
    {
        public void Receive(string text)
        {
            object data = new OzPDUString { Str = text };
            ProcessDataReceivedFromLayerBelow(ref data);
        }
    }

    [Fact]
    public void TheModemNmeaLayerGivesTheFixOfAGgaSentenceFollowedByAGsaSentence()
    {
        var nmea = new Nmea();
        var fixes = new List<OzGPSData>();
        nmea.OnDataReceived += (_, e) => { lock (fixes) fixes.Add((OzGPSData)e.PDU); };
        nmea.Receive("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n");
        for (int i = 0; i < 50 && fixes.Count == 0; i++) Thread.Sleep(100);
        Assert.Equal(48.1173, Assert.Single(fixes).Latitude, 4);
    }
}

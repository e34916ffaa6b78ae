/*
 * Registers a factory that picks the serial port presence monitor at runtime: TakeOver creates an
 * instance and sets it as the shared factory, and GetMonitor logs and returns a new Linux monitor
 * on Unix-like systems, otherwise a Windows one.
 */
using Ozeki;

namespace Ozeki;

public class OzPortPresenceMonitor_Factory_Windows : OzPortPresenceMonitor_Factory
{
    public static void TakeOver()
    {
        OzPortPresenceMonitor_Factory_Windows instance = new OzPortPresenceMonitor_Factory_Windows();
        OzPortPresenceMonitor_Factory.SetInstance(instance);
    }

    public override IPortPresenceMonitor GetMonitor()
    {
        if (CyneTraWindows.IsRunningOnUnixLikeSystem())
        {
            OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Information, "Serial port presence monitoring on Linux started.");
            return new OzSerialPortPresenceMonitor_Linux();
        }

        OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Information, "Serial port presence monitoring on Windows started.");
        return new OzSerialPortPresenceMonitor_Windows();
    }
}

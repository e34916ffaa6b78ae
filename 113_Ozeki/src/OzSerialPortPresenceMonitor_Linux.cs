/*
 * Polls /dev for serial device nodes: Start takes a first snapshot of /dev/ttyUSB* and
 * /dev/ttyACM* paths and schedules checkPortList every ten seconds, each check rescans and raises
 * OnPortListChanged only when the list differs, and Stop unschedules the entry Start saved.
 * GetPortList returns the scanned paths followed by the caller's virtual ports.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki;

public class OzSerialPortPresenceMonitor_Linux : IPortPresenceMonitor
{
    private List<string> currentPortNameList;
    public event EventHandler<EventArgs> OnPortListChanged;

    void callOnPortListChanged()
    {
        string portNames = string.Join(", ", currentPortNameList);
        OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Information, "Port list changed to: " + portNames);
        OnPortListChanged.Raise(this, EventArgs.Empty);
    }

    public void Start()
    {
        currentPortNameList = GetPortNames();
        string portNames = string.Join(", ", currentPortNameList);
        OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Information, "Ports: " + portNames);

        hbe = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzSerialPortPresenceMonitor_Linux",
            this.checkPortList,
            TimeSpan.FromSeconds(10),
            false);
    }

    public void Stop()
    {
        OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbe);
    }

    OzHeartBeatEntry hbe;

    /// <summary>
    /// Set while a scan runs so that overlapping timer ticks skip instead of queuing.
    /// </summary>
    bool _checkInProgress;
    private void checkPortList()
    {
        // The unlocked check lets a busy tick return at once; the second check inside the lock
        // settles races between ticks.
        if (_checkInProgress)
            return;
        lock (this)
        {
            if (_checkInProgress)
                return;
            _checkInProgress = true;
            try
            {
                checkportListSync();
            }
            catch
            {
            }
            // Reached even when the scan throws, because the empty catch swallows the exception,
            // so later ticks are not blocked.
            _checkInProgress = false;
        }
    }

    private void checkportListSync()
    {
        List<string> newList = GetPortNames();
        string newPortNames = string.Join(", ", newList);
        string currentPortNames = string.Join(", ", currentPortNameList);

        // Lists are compared as joined text; for example [/dev/ttyACM0] against [/dev/ttyACM0,
        // /dev/ttyUSB0] gives different strings, so the new list is stored and announced.
        if (newPortNames == currentPortNames)
            return;

        currentPortNameList = newList;
        callOnPortListChanged();
    }

    public String[] GetPortList(List<string> virtualPorts)
    {
        String[] serports = new String[] { };
        String[] modports = new String[] { };

        try
        {
            serports = GetPortNames().ToArray();
        }
        catch
        {
        }


        // modports stays empty here, so the result is serial ports then virtual ports; with two
        // device paths and one virtual port the array holds three, the virtual one at index 2.
        int totalCount = modports.Length + serports.Length + virtualPorts.Count;

        StringBuilder sb = new StringBuilder();

        String[] port_array = new String[totalCount];

        int i;
        for (i = 0; i < modports.Length; i++)
        {
            port_array[i] = modports[i];
            if (sb.Length > 0) sb.Append(",");
            sb.Append(port_array[i]);
        }
        for (int i1 = i; i1 < (serports.Length + i); i1++)
        {
            port_array[i1] = serports[i1 - i];
            if (sb.Length > 0) sb.Append(",");
            sb.Append(port_array[i1]);
        }

        lock (virtualPorts)
        {
            for (int j = 0; j < virtualPorts.Count; j++)
            {
                var portName = virtualPorts[j];
                port_array[(modports.Length + serports.Length) + j] = virtualPorts[j];
                if (sb.Length > 0) sb.Append(",");
                sb.Append(portName);
            }
        }


        return port_array;
    }

    List<string> GetPortNames()
    {
        List<string> result = new List<string>();
        var list = ZenbeNex.ListFiles("/dev", "*");
        foreach (string x in list)
        {
            if (x.StartsWith("/dev/ttyUSB"))
                result.Add(x);
            if (x.StartsWith("/dev/ttyACM"))
                result.Add(x);
        }
        // Sorting makes the snapshot independent of directory listing order, which the text
        // comparison in checkportListSync depends on.
        result.Sort();
        return result;
    }
}

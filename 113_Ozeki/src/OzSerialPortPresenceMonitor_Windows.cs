/*
 * Tracks Windows serial ports and modems: Start subscribes two WMI watchers to Plug and Play
 * device creation and deletion, and either event raises OnPortListChanged with no details, so
 * listeners call GetPortList to read the current state. GetPortList combines modem names from the
 * registry, serial port names from a WMI query and the caller's virtual ports.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.AccessControl;

namespace Ozeki;

public class OzSerialPortPresenceMonitor_Windows : IPortPresenceMonitor
{
    private ManagementEventWatcher _attachWatcher;
    private ManagementEventWatcher _removeWatcher;
    /// <summary>
    /// Registry path under HKEY_LOCAL_MACHINE whose subkeys getModemList reads as modem driver
    /// entries.
    /// </summary>
    private const string modemdrivers = "SYSTEM\\CurrentControlSet\\Control\\Class\\{4D36E96D-E325-11CE-BFC1-08002BE10318}\\";

    public event EventHandler<EventArgs> OnPortListChanged;

    public void Start()
    {
        // WITHIN 2 makes WMI poll for created or deleted Win32_PnPEntity instances every two
        // seconds, so any device change, not only a serial port, fires an event.
        WqlEventQuery attachQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
        WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
        _attachWatcher = new ManagementEventWatcher(attachQuery);
        _removeWatcher = new ManagementEventWatcher(removeQuery);
        _attachWatcher.EventArrived += _attachWatcher_EventArrived;
        _removeWatcher.EventArrived += _removeWatcher_EventArrived;
        _attachWatcher.Start();
        _removeWatcher.Start();
    }

    public void Stop()
    {
        // Handlers are detached before stopping so later arrivals no longer raise
        // OnPortListChanged; errors while stopping or disposing are swallowed.
        _attachWatcher.EventArrived -= _attachWatcher_EventArrived;
        _removeWatcher.EventArrived -= _removeWatcher_EventArrived;

        try
        {
            _attachWatcher.Stop();
            _attachWatcher.Dispose();
            _attachWatcher = null;
            _removeWatcher.Stop();
            _removeWatcher.Dispose();
            _removeWatcher = null;
        }
        catch
        {
        }
    }

    void _attachWatcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        OnPortListChanged.Raise(this, EventArgs.Empty);

    }

    void _removeWatcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        OnPortListChanged.Raise(this, EventArgs.Empty);
    }

    public String[] GetPortList(List<string> virtualPorts)
    {
        String[] serports = new String[] { };
        String[] modports = new String[] { };

        try
        {
            serports = GetPortNames().ToArray();

            // Both lookups share one try, so if one throws, the lists not yet filled stay empty
            // and the method still returns the virtual ports.
            modports = getModemList().ToArray(); ;
        }
        catch
        {
        }


        // Order is modems, then serial ports, then virtual ports; with one modem, two serial ports
        // and one virtual port, the indices are 0, 1-2 and 3.
        int totalCount = modports.Length + serports.Length + virtualPorts.Count;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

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

    List<string> getModemList()
    {
        List<string> modemList = new List<string>();

        // On Unix-like systems the registry is not read and the list stays empty.
        if (CyneTraWindows.IsRunningOnUnixLikeSystem())
        {
            return modemList;
        }

        try
        {
            // A missing key makes OpenSubKey return null so the next call throws; any failure is
            // logged and the names gathered so far are returned.
            Microsoft.Win32.RegistryKey driverKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(modemdrivers);
            String[] keyNames = driverKeys.GetSubKeyNames();
            modemList = new List<string>();

            for (int x = 0; x < keyNames.Length; x++)
            {
                addModemName(modemList, driverKeys, keyNames[x]);
            }
        }
        catch (Exception e)
        {
            OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Error, "Location: ozSerialPort/getModemList, cannot read port names, " + e.Message);
        }

        return modemList;

    }

    void addModemName(List<string> modemList, Microsoft.Win32.RegistryKey modemDriverKeys, String keyName)
    {
        try
        {
            // A subkey named Properties is skipped rather than read as a modem.
            if (keyName == "Properties")
            {
                return;
            }
            Microsoft.Win32.RegistryKey subKey = modemDriverKeys.OpenSubKey(keyName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
            String friendlyName = (String)subKey.GetValue("FriendlyName");
            String attachment = (String)subKey.GetValue("AttachedTo");

            // Only entries with an AttachedTo value are listed, as friendly name plus attachment,
            // e.g. Modem and COM3 give "Modem (COM3)"; a failing subkey is swallowed so the rest
            // are still read.
            if (!string.IsNullOrEmpty(attachment))
            {
                System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder();
                nameBuilder.Append(friendlyName).Append(" (").Append(attachment).Append(")");
                modemList.Add(nameBuilder.ToString());
            }

        }
        catch
        {
        }
    }


    List<string> GetPortNames()
    {
        List<string> result = new List<string>();
        // Asks WMI for Plug and Play devices of one device class and keeps each trimmed Name; a
        // query failure leaves whatever was collected.
        SelectQuery query = new SelectQuery("SELECT * FROM Win32_PnPEntity WHERE ClassGuid = '{4d36e978-e325-11ce-bfc1-08002be10318}'");

        // ManagementObjectSearcher initialization.
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

        try
        {
            // Execute query collection.
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementBaseObject m in queryCollection)
            {
                string str = m["Name"].ToString();
                result.Add(str.Trim());
            }
        }
        catch
        {
        }
        return result;
    }
}

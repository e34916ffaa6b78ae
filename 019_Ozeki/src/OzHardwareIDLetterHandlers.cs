/*
 * Supplies Linux sources for the hardware-ID parts: disk, motherboard, network, operating system
 * and an eth0 MAC address. Each class overrides GetHardwareIDString and returns an empty string
 * when its source is absent. The network ID picks from the MAC addresses that
 * OzNetworkInformationLinux collects once from /sys/class/net.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class OzHardwareIDHDD_Linux : OzHardwareIDHDDBase
    {
        public override string GetHardwareIDString()
        {
            // The Pi check comes first, so on a Pi the SD-card ID is used even when the Mono check
            // would also pass. When neither check passes, the disk part is empty.
            if (CyneTraWindows.IsRunningOnPi())
                return new OzHardwareID_PIOrAndroid_SDCard().GetHardwareIDString();

            if (CyneTraWindows.IsRunningOnMono())
                return new OzHardwareID_Linux_HDD().GetHardwareIDString();

            return string.Empty;
        }
    }

    public class OzHardwareIDMotherboard_Linux : OzHardwareIDMotherboardBase
    {
        string _uuid = "";

        /// <summary>
        /// Reads the DMI product UUID once, at construction, keeping only the first line; without
        /// the file the ID stays empty.
        /// </summary>
        public OzHardwareIDMotherboard_Linux()
        {
            string path = "/sys/devices/virtual/dmi/id/product_uuid";

            if (System.IO.File.Exists(path))
            {
                string[] content = File.ReadAllLines(path);
                _uuid = content[0];
            }
        }

        public override string GetHardwareIDString()
        {
            return _uuid;
        }
    }

    public class OzHardwareIDNetwork_Linux : OzHardwareIDNetworkBase
    {
        public override string GetHardwareIDString()
        {
            // Returns the first address that is not all zeros, in the order the directories were
            // listed. Interfaces with no hardware address, such as loopback, report zeros and are
            // skipped.
            foreach (var addr in OzNetworkInformationLinux.MacAddresses)
            {
                if (!addr.Equals("00:00:00:00:00:00"))
                    return addr;
            }

            return String.Empty;
        }
    }

    public static class OzNetworkInformationLinux
    {
        public static List<string> MacAddresses;

        /// <summary>
        /// Runs once, on first use of the class, so interfaces added later are not seen. An
        /// exception here, such as from a missing /sys/class/net, surfaces as a
        /// TypeInitializationException on every later access.
        /// </summary>
        static OzNetworkInformationLinux()
        {
            MacAddresses = new List<string>();

            foreach (var dir in System.IO.Directory.GetDirectories("/sys/class/net/", "*"))
            {
                string path = dir + "/address";
                if (System.IO.File.Exists(path))
                {
                    string[] content = File.ReadAllLines(path);
                    MacAddresses.Add(content[0]);
                }
            }
        }
    }

    public class OzHardwareIDOperatingSystem_Linux : OzHardwareIDOperatingSystemBase
    {
        public override string GetInstallDate()
        {
            // Uses the creation time of /lost+found, formatted with the current culture, as the
            // installation date.
            return Directory.GetCreationTime("/lost+found").ToString();
        }

        public override string GetSerialNumber()
        {
            return string.Empty;
        }

        /// <summary>
        /// The serial number is empty, so this part contributes an empty string.
        /// </summary>
        public override string GetHardwareIDString()
        {
            return GetSerialNumber();
        }
    }

    public class OzHardwareID_PI_Ethernet : OzHardwareID
    {
        static string PathoToMAC = "/sys/class/net/eth0/address";

        public override OzHardwareIDLetter BetuKod
        {
            get {return OzHardwareIDLetter.Y;}
            // The setter ignores its value, so the letter is always Y.
            protected set { }
        }

        public override string GetHardwareIDString()
        {
            var result = "";
            if (File.Exists(PathoToMAC))
            {
                using (FileStream fs = File.OpenRead(PathoToMAC))
                using (StreamReader reader = new StreamReader(fs))
                {
                    // Peek returns -1 at end of stream, so an empty file leaves the result empty.
                    if (reader.Peek() > 0)
                        result = reader.ReadLine();
                }
            }
            
            return result;
        }
    }
}

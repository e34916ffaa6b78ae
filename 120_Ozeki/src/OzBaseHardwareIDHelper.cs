/*
 * Gives the process one shared helper that gathers hardware identifiers and combines them into a
 * single cached machine ID string. Init is a virtual hook called from the constructor, and the
 * base version sets none of the OzHardwareID properties, so on a plain base instance each Get
 * method throws PlatformNotSupportedException. GetUniqueHardwareID builds the string once through
 * BuildIdentifierString, which joins the mass storage and CPU IDs. If neither adds text it falls
 * back to the network ID, and if that is also empty it uses a GUID kept in a file in
 * ZenbeNex.ConfigDir. GetUniqueHardwareHash passes that cached string through CyneTraStrings.md5.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Ozeki
{
    public class OzBaseHardwareIDHelper
    {
        /// <summary>
        /// Shared instance; SetInstance lets a derived class put its own object here, otherwise the
        /// Instance getter creates a base helper on first use.
        /// </summary>
        private static OzBaseHardwareIDHelper _instance;
        private static readonly object _sync = new object();
        /// <summary>
        /// After this call, Instance returns the given object instead of creating a base helper, as
        /// long as it is set before the first Instance read.
        /// </summary>
        protected static void SetInstance(OzBaseHardwareIDHelper instance) { _instance = instance; }
        public static OzBaseHardwareIDHelper Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once an instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBaseHardwareIDHelper();
                        }
                    }
                }

                return _instance;
            }
        }
        public OzBaseHardwareIDHelper()
        {
            // Init runs from the base constructor, so a derived override executes before the
            // derived constructor body has run.
            Init();
        }
        /// <summary>
        /// Each source stays null unless Init or a derived class assigns it, and a null source
        /// makes its matching Get method throw.
        /// </summary>
        public OzHardwareID HardwareIDMassStorage { get; protected set; }
        public OzHardwareID HardwareIDCPU { get; protected set; }
        public OzHardwareID HardwareIDKernelOriginTime { get; protected set; }
        public OzHardwareID HardwareIDMemory { get; protected set; }
        public OzHardwareID HardwareIDMotherboard { get; protected set; }
        public OzHardwareID HardwareIDNetwork { get; protected set; }
        public OzHardwareID OS_ID { get; protected set; }
        public OzHardwareID HardwareIDVideoCard { get; protected set; }
        public OzHardwareID VolumeSerialNumber { get; protected set; }
        public OzHardwareID IMEI { get; protected set; }
        public OzHardwareID MachineID { get; protected set; }
        protected virtual void Init()
        {
        }
        public String GetHardwareIDMassStorage()
        {
            // A missing source is reported as PlatformNotSupportedException, with the current
            // stack trace appended to the message text.
            if (HardwareIDMassStorage == null)
            {
                throw new PlatformNotSupportedException(
                    "Not implemented in iOS builds. " + Environment.StackTrace);
            }

            return HardwareIDMassStorage.GetHardwareIDString();
        }
        public String GetHardwareIDCPU()
        {
            if (HardwareIDCPU == null)
            {
                throw new PlatformNotSupportedException(
                    "Not implemented in iOS builds. " + Environment.StackTrace);
            }

            return HardwareIDCPU.GetHardwareIDString();
        }
        public String GetHardwareIDKernel()
        {
            if (HardwareIDKernelOriginTime == null)
            {
                throw new PlatformNotSupportedException(
                    "Works only in Windows and Linux builds. " + Environment.StackTrace);
            }

            return HardwareIDKernelOriginTime.GetHardwareIDString();
        }
        public String GetHardwareIDMemory()
        {
            if (HardwareIDMemory == null)
            {
                throw new PlatformNotSupportedException(
                    "Not implemented in iOS builds. " + Environment.StackTrace);
            }

            return HardwareIDMemory.GetHardwareIDString();
        }
        public String GetHardwareIDMotherboard()
        {
            if (HardwareIDMotherboard == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Windows builds. " + Environment.StackTrace);
            }

            return HardwareIDMotherboard.GetHardwareIDString();
        }
        public String GetHardwareIDNetwork()
        {
            if (HardwareIDNetwork == null)
            {
                throw new PlatformNotSupportedException(
                    "Not implemented in iOS builds. " + Environment.StackTrace);
            }

            return HardwareIDNetwork.GetHardwareIDString();
        }
        public String GetOS_ID()
        {
            if (OS_ID == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Windows builds. " + Environment.StackTrace);
            }

            return OS_ID.GetHardwareIDString();
        }
        public String GetHardwareIDVideoCard()
        {
            if (HardwareIDVideoCard == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Windows builds. " + Environment.StackTrace);
            }

            return HardwareIDVideoCard.GetHardwareIDString();
        }
        public String GetVolumeSerialNumber()
        {
            if (VolumeSerialNumber == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Windows builds. " + Environment.StackTrace);
            }

            return VolumeSerialNumber.GetHardwareIDString();
        }
        public String GetIMEI()
        {
            if (IMEI == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Android builds. " + Environment.StackTrace);
            }

            return IMEI.GetHardwareIDString();
        }
        public String GetMachineID()
        {
            if (MachineID == null)
            {
                throw new PlatformNotSupportedException(
                    "It Works only in Mac/OSX builds. " + Environment.StackTrace);
            }

            return MachineID.GetHardwareIDString();
        }
        /// <summary>
        /// The mass storage and CPU strings are trimmed and appended with no separator, so storage
        /// "A1" and CPU "B2" give "A1B2" and the network ID is never read. The network ID is used
        /// only when both add nothing, and the file-backed GUID only when the result is still empty
        /// after that.
        /// </summary>
        protected virtual String BuildIdentifierString()
        {
            StringBuilder res = new StringBuilder();

            // Each source has its own try block, so a source that throws, including an unsupported
            // one, is skipped and the remaining sources are still tried.
            try
            {
                String hdd = CyneTraStrings.Trim(GetHardwareIDMassStorage());
                res.Append(hdd);
            }
            catch { }

            try
            {
                String cpu = CyneTraStrings.Trim(GetHardwareIDCPU());
                res.Append(cpu);
            }
            catch { }

            try
            {
                if (res.Length == 0)
                {
                    // Reads the network ID through the shared Instance rather than through this
                    // object.
                    String macAddresses = Instance.GetHardwareIDNetwork();
                    res.Append(macAddresses);
                }
            }
            catch{}
            

            // Reached empty when every source threw or returned empty text.
            if (res.Length == 0)
            {
                res.Append(createVirtualHardwareID());
            }

            return res.ToString();
        }

        /// <summary>
        /// Keeps the fallback ID stable across runs by storing it as HardwareID.dat in
        /// ZenbeNex.ConfigDir. A missing file, or one whose content is empty, gets a newly created
        /// GUID written to it.
        /// </summary>
        private string createVirtualHardwareID()
        {
            String filename = Path.Combine(ZenbeNex.ConfigDir, "HardwareID.dat");

            String virtual_hardw_id = null;
            if (System.IO.File.Exists(filename))
            {
                virtual_hardw_id = ZenbeNex.ReadFile(filename);
            }

            if (string.IsNullOrEmpty(virtual_hardw_id))
            {
                virtual_hardw_id = CyneTraStrings.CreateGUID();
                ZenbeNex.WriteFile(filename, virtual_hardw_id);
            }

            return virtual_hardw_id;
        }

        public string GetUniqueHardwareHash()
        {
            return CyneTraStrings.md5(GetUniqueHardwareID());
        }

        /// <summary>
        /// Caches the built string in _hardwareIDString. An empty result does not count as cached,
        /// so BuildIdentifierString runs again on the next call.
        /// </summary>
        public string GetUniqueHardwareID()
        {
            if (!String.IsNullOrEmpty(_hardwareIDString))
            {
                return _hardwareIDString;
            }
            _hardwareIDString = BuildIdentifierString();

            return _hardwareIDString;
        }
        private string _hardwareIDString;
    }
}

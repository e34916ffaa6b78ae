/*
 * Maps the Windows Remote Access Service functions and structures to .NET so the program can dial
 * a connection, hang it up, read and write phone book entries, and read the IP address a
 * connection received. The structures are classes with sequential layout and CharSet.Auto, so the
 * marshaller copies them field by field into the native layout and picks matching Unicode or ANSI
 * entry points and string widths. getRasIP calls RasGetProjectionInfo with a freshly sized
 * RASPPPIP and turns any failure into text. translateRasCallBack turns the state and error a dial
 * notifier receives into one short line. Both hand error codes to
 * rasErrorTranslator.getRasErrorString.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ozRAS
{
    /// <summary>
    /// Declarations of the Windows Remote Access Service API (rasapi32.dll) used to dial the GPRS
    /// connection. Windows only.
    /// </summary>
    public static class Ras
    {
        /// <summary>
        /// Buffer lengths in characters; the structures below add one for the terminating null
        /// where the native field does, so a 256-character limit becomes a SizeConst of 257.
        /// </summary>
        private const int MAX_PATH = 260;
        private const int RAS_MaxEntryName = 256;
        private const int RAS_MaxPhoneNumber = 128;
        private const int RAS_MaxCallbackNumber = RAS_MaxPhoneNumber;
        private const int RAS_MaxAreaCode = 10;
        private const int RAS_MaxDeviceType = 16;
        private const int RAS_MaxDeviceName = 128;
        private const int RAS_MaxPadType = 32;
        private const int RAS_MaxX25Address = 200;
        private const int RAS_MaxFacilities = 200;
        private const int RAS_MaxUserData = 200;
        private const int RAS_MaxDnsSuffix = 256;
        private const int UNLEN = 256;
        private const int PWLEN = 256;
        private const int DNLEN = 15;
        /// <summary>
        /// Projection type that getRasIP passes to RasGetProjectionInfo to ask for the PPP IP
        /// result.
        /// </summary>
        private const int RASP_PppIp = 0x8021;

        /// <summary>
        /// A member without an explicit value takes the previous value plus one, so the order is
        /// part of the native contract: RASCS_PortOpened is 1, RASCS_SubEntryDisconnected 23,
        /// RASCS_RetryAuthentication 0x1001 and RASCS_Disconnected 0x2001. Inserting or removing a
        /// member shifts every later value.
        /// </summary>
        public enum RASCONNSTATE
        {
            RASCS_OpenPort = 0,
            RASCS_PortOpened,
            RASCS_ConnectDevice,
            RASCS_DeviceConnected,
            RASCS_AllDevicesConnected,
            RASCS_Authenticate,
            RASCS_AuthNotify,
            RASCS_AuthRetry,
            RASCS_AuthCallback,
            RASCS_AuthChangePassword,
            RASCS_AuthProject,
            RASCS_AuthLinkSpeed,
            RASCS_AuthAck,
            RASCS_ReAuthenticate,
            RASCS_Authenticated,
            RASCS_PrepareForCallback,
            RASCS_WaitForModemReset,
            RASCS_WaitForCallback,
            RASCS_Projected,
            RASCS_StartAuthentication,
            RASCS_CallbackComplete,
            RASCS_LogonNetwork,
            RASCS_SubEntryConnected,
            RASCS_SubEntryDisconnected,
            RASCS_Interactive = 0x1000,
            RASCS_RetryAuthentication,
            RASCS_CallbackSetByCaller,
            RASCS_PasswordExpired,
            RASCS_InvokeEapUI,
            RASCS_Connected = 0x2000,
            RASCS_Disconnected
        }

        /// <summary>
        /// Bits for the dwfOptions field of RASENTRY; [Flags] lets further RASEO bits be combined
        /// with |.
        /// </summary>
        [Flags]
        public enum dwfOption : uint
        {
            RASEO_RemoteDefaultGateway = 0x00000010
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASDIALEXTENSIONS
        {
            /// <summary>
            /// dwSize must hold the size of the native structure. Marshal.SizeOf on this same class
            /// gives that size for the character set in use, so the field is correct as soon as an
            /// instance is created.
            /// </summary>
            public int dwSize = Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
            public uint dwfOptions;
            public IntPtr hwndParent;
            /// <summary>
            /// The two reserved fields are pointer-sized, which UIntPtr keeps at 4 bytes in a
            /// 32-bit process and 8 in a 64-bit one.
            /// </summary>
            public UIntPtr reserved;
            public UIntPtr reserved1;
            public int dwSizeofEapInfo;
            public IntPtr pbEapInfo;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASDIALPARAMS
        {
            public int dwSize = Marshal.SizeOf(typeof(RASDIALPARAMS));
            /// <summary>
            /// ByValTStr copies the string into an inline buffer of SizeConst characters, with the
            /// last one used for the terminator; longer strings are cut off.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            public string szEntryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
            public string szPhoneNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxCallbackNumber + 1)]
            public string szCallbackNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)]
            public string szUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)]
            public string szPassword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)]
            public string szDomain;
            public int dwSubEntry;
            /// <summary>
            /// dwCallbackId is pointer-sized in the native structure, hence UIntPtr.
            /// </summary>
            public UIntPtr dwCallbackId;
        }

        /// <summary>
        /// The phone book entry (RASENTRY as of Windows XP).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASENTRY
        {
            /// <summary>
            /// Unlike the other structures, dwSize has no initializer here. It has to be set to the
            /// native size, such as Marshal.SizeOf(typeof(RASENTRY)), before the entry is
            /// marshalled for RasGetEntryProperties or RasSetEntryProperties.
            /// </summary>
            public int dwSize;
            /// <summary>
            /// Holds RASEO bits such as dwfOption.RASEO_RemoteDefaultGateway.
            /// </summary>
            public uint dwfOptions;
            public int dwCountryID;
            public int dwCountryCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxAreaCode + 1)]
            public string szAreaCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
            public string szLocalPhoneNumber;
            public int dwAlternateOffset;
            public int ipaddr;
            public int ipaddrDns;
            public int ipaddrDnsAlt;
            public int ipaddrWins;
            public int ipaddrWinsAlt;
            public int dwFrameSize;
            public int dwfNetProtocols;
            public int dwFramingProtocol;
            /// <summary>
            /// Path fields use MAX_PATH with no added character, as the native declaration does.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szScript;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szAutodialDll;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szAutodialFunc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
            public string szDeviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
            public string szDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPadType + 1)]
            public string szX25PadType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxX25Address + 1)]
            public string szX25Address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxFacilities + 1)]
            public string szX25Facilities;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxUserData + 1)]
            public string szX25UserData;
            public int dwChannels;
            public int dwReserved1;
            public int dwReserved2;
            public int dwSubEntries;
            public int dwDialMode;
            public int dwDialExtraPercent;
            public int dwDialExtraSampleSeconds;
            public int dwHangUpExtraPercent;
            public int dwHangUpExtraSampleSeconds;
            public int dwIdleDisconnectSeconds;
            public int dwType;
            public int dwEncryptionType;
            public int dwCustomAuthKey;
            public Guid guidId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szCustomDialDll;
            public int dwVpnStrategy;
            public int dwfOptions2;
            public int dwfOptions3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDnsSuffix)]
            public string szDnsSuffix;
            public int dwTcpWindowSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPrerequisitePbk;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            public string szPrerequisiteEntry;
            public int dwRedialCount;
            /// <summary>
            /// The layout must match the native RASENTRY field for field. A missing or extra field
            /// moves every later offset and changes the size Marshal.SizeOf reports.
            /// </summary>
            public int dwRedialPause;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASPPPIP
        {
            /// <summary>
            /// Set on creation; getRasIP passes it in as the buffer size.
            /// </summary>
            public int dwSize = Marshal.SizeOf(typeof(RASPPPIP));
            public int dwError;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szIpAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szServerIpAddress;
        }

        /// <summary>
        /// lphRasConn must be IntPtr.Zero on entry and receives the connection handle. With a
        /// notifier, RasDial returns at once and reports each RASCONNSTATE through the delegate, so
        /// the delegate must stay referenced from managed code until the dial ends.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasDial(RASDIALEXTENSIONS lpRasDialExtensions, string lpszPhonebook, RASDIALPARAMS lpRasDialParams, uint dwNotifierType, RasDialFunc1 lpvNotifier, ref IntPtr lphRasConn);

        /// <summary>
        /// Takes the handle that RasDial returned.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasHangUp(IntPtr hrasconn);

        /// <summary>
        /// cBufSize counts characters, so the StringBuilder's capacity must be at least that large.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetErrorString(uint uErrorValue, StringBuilder lpszErrorString, int cBufSize);

        /// <summary>
        /// lpRasEntry points to unmanaged memory holding a marshalled RASENTRY. lpdwEntryInfoSize
        /// passes in its size and receives the size needed. The device info arguments are plain
        /// ints, so only 0 can be passed for them.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetEntryProperties(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);

        /// <summary>
        /// Writes an entry from unmanaged memory of dwEntryInfoSize bytes, laid out as RASENTRY
        /// with dwSize set.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasSetEntryProperties(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, int lpbDeviceInfo, int dwDeviceInfoSize);

        /// <summary>
        /// [In, Out] makes the marshaller copy the filled RASPPPIP back into the managed object;
        /// without Out the caller would see only the values it sent.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetProjectionInfo(IntPtr hrasconn, int rasprojection, [In, Out] RASPPPIP lpprojection, ref int lpcb);

        /// <summary>
        /// Reads the IP address the provider assigned to the connection (its PPP IP projection).
        /// </summary>
        public static bool getRasIP(IntPtr hrasconn, out string ipAddress, out string errorMessage)
        {
            var projection = new RASPPPIP();
            // The size goes in as the buffer length. The call may write back the length it needed,
            // which is not read afterwards.
            int size = projection.dwSize;
            uint ret = RasGetProjectionInfo(hrasconn, RASP_PppIp, projection, ref size);
            // The call can fail in two ways: it returns a code, or it succeeds but PPP IP
            // negotiation reports an error in dwError. The call's code takes precedence, so only
            // when ret is 0 does the message describe dwError.
            if (ret != 0 || projection.dwError != 0)
            {
                ipAddress = "";
                errorMessage = rasErrorTranslator.getRasErrorString(ret != 0 ? ret : (uint)projection.dwError);
                return false;
            }
            // szIpAddress is the address given to this side of the link; szServerIpAddress is not
            // returned.
            ipAddress = projection.szIpAddress;
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Text for a RasDial notification: the state reached and, when dwError is set, the error.
        /// </summary>
        public static string translateRasCallBack(uint unMsg, RASCONNSTATE rascs, uint dwError)
        {
            // Enum names lose their prefix, so RASCS_Connected becomes "Connected". A value with
            // no member, such as 0x1005, prints as its decimal number, which Replace leaves
            // unchanged.
            string state = rascs.ToString().Replace("RASCS_", "");
            // With dwError 0 only the state name is returned; otherwise the line reads like
            // "Authenticate: " followed by the error text.
            if (dwError == 0)
                return state;
            return state + ": " + rasErrorTranslator.getRasErrorString(dwError);
        }
    }
}

/*
 * Finds a modem driver in the registry by name or by port and keeps its port, name, speed and
 * driver key, then uses them to write and adjust a RAS phonebook entry named MMS. openModem or
 * openModemOnPort must succeed first. Only then is the opened flag set, which setModemInitString
 * requires, and only then are the fields filled that createPhoneBookFile substitutes.
 * setModemDialString supplies the phone number for the file, and updatePhoneBookEntry edits the
 * written entry through the RAS API. Failures come back as false plus a message built by the
 * RASError instance.
 */
using System;
using System.Runtime.InteropServices;
using CyneTra;
using ozRAS;

namespace ozRAS
{
	internal class RASModem
	{
		// modem regkeys
		const string regKeyModemInstallist = @"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Enum\Root\MODEM\";
		const string regKeyModemDrivers = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{4D36E96D-E325-11CE-BFC1-08002BE10318}\";

		/// <summary>
		/// Set only when getModemNames matches a modem; openModem clears it before each lookup.
		/// </summary>
		private bool opened;
		public string portName = "";
		public string portSpeed = "";
		public string friendlyName = "";
		/// <summary>
		/// Driver subkey of the matched modem, where setModemInitString writes UserInit.
		/// </summary>
		private string registryKey="";
		public string dialString="";
		public RASError error;


		public RASModem(OzLogger logger)
		{
			error = new RASError(logger);
		}

		/// <summary>
		/// Passes an empty port filter, so every driver's name is listed.
		/// </summary>
		public bool getModemNames(bool includePortInfo, out string[] modemNames, out string errorMessage)
		{return getModemNames("", includePortInfo, out modemNames, out errorMessage);}
		
		public bool getModemNames(string onPortName, bool includePortInfo, out string[] modemNames, out string errorMessage)
		{
			return getModemNames("", onPortName, includePortInfo, out modemNames, out errorMessage);
		}

		/// <summary>
		/// Copies Marshal.SizeOf(anyType) bytes from position into unmanaged memory and marshals
		/// them into a new instance. Returns null when fewer bytes remain, e.g. a 16-byte type at
		/// position 10 of a 20-byte array.
		/// </summary>
		public static object RawDeserialize(byte[] rawData,int position,Type anyType)
		{
			int size = Marshal.SizeOf(anyType);
			if(size > rawData.Length - position)
				return null;
			IntPtr buffer = Marshal.AllocHGlobal(size);
			Marshal.Copy(rawData,position,buffer,size);
			object retobj = Marshal.PtrToStructure(buffer,anyType);
			Marshal.FreeHGlobal(buffer);
			return retobj;
		}
		/// <summary>
		/// Reverse of RawDeserialize: marshals the object into unmanaged memory and copies it into
		/// a new byte array of exactly its marshaled size.
		/// </summary>
		public static byte[] RawSerialize(object anything)
		{
			int rawsize = Marshal.SizeOf(anything);
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.StructureToPtr(anything,buffer,false);
			byte[] rawdatas = new byte[rawsize];
			Marshal.Copy(buffer,rawdatas,0,rawsize);
			Marshal.FreeHGlobal(buffer);
			return rawdatas;
		}

		public bool getModemNames(string openModemName, string onPortName, bool includePortInfo, out string[] modemNames, out string errorMessage)
		{
			errorMessage = "";
			modemNames = new string[0];
			string[] _subKeys;
			System.Collections.ArrayList _names;
			int _i;
			string _regKey;
			string _portName = "";
			string _friendlyName = "";
			string _displayName = "";
			string _readError = "";
			byte[] _dcb;
			// Each subkey under the driver class key is one installed modem driver; if enumeration
			// fails, the method returns false with the registry's message and an empty list.
			if(OzRegistry.GetSubKeys(regKeyModemDrivers, out _subKeys, out errorMessage))
			{
				_names = new System.Collections.ArrayList();
				for(_i = 0; _i < _subKeys.Length; _i++)
				{
					_regKey = regKeyModemDrivers + _subKeys[_i] + "\\";

					OzRegistry.ReadValue(_regKey, "AttachedTo", "", true, true, out _portName, out _readError);
					OzRegistry.ReadValue(_regKey, "FriendlyName", "", true, true, out _displayName, out _readError);
					_friendlyName = _displayName;
					// The suffixed form, e.g. "Standard Modem (COM1)", is what gets listed, and it
					// is one of the two names accepted below for openModemName.
					if(includePortInfo)
						_displayName = _displayName + " ("+_portName+")";

					// The port filter is an exact ordinal comparison with AttachedTo, so "COM1"
					// does not match "com1".
					if(onPortName == "" || _portName == onPortName)
						_names.Add(_displayName);

					if(openModemName != "")
					{
						// The first driver whose plain or suffixed name matches wins. The method
						// returns at once, so modemNames stays an empty array in that case.
						if(openModemName == _friendlyName || openModemName == _displayName)
						{
							this.portName = _portName;
							this.friendlyName = _friendlyName;
							this.registryKey = _regKey;

							if(!OzRegistry.ReadValue(_regKey, "DCB", null, true, true, out _dcb, out errorMessage))
								return false;

							// Bytes 4–6 of the DCB are read as a little-endian speed, e.g. 00 96
							// 00 gives 0 + 150*256 + 0 = 38400; with fewer than eight bytes,
							// portSpeed keeps its earlier value.
							if(_dcb.Length > 7)
								this.portSpeed = (_dcb[4] + _dcb[5]*256 + _dcb[6]*256*256).ToString();

							opened = true;
							return true;
						}
					}
				}
				modemNames = new string[_names.Count];
				for(int i = 0; i < _names.Count; i++)
					modemNames[i] = (string) _names[i];

				// Reaching here with a name to open means no driver matched, so the list is still
				// returned but the call fails.
				if(openModemName == "")
					return true;
				else
				{
					errorMessage = error.Report(RASError.MODEM_NOT_FOUND, "NAME", openModemName);
					return false;
				}
			}
			else
			{
				modemNames = new string[0];
				return false;
			}
		}

		public bool openModemOnPort(string portName, out string errorMessage)
		{
			string[] _modems;

			// Lists with port suffixes, so the single name passed to openModem is the suffixed
			// form, which getModemNames accepts as a display-name match.
			if(this.getModemNames(portName, true, out _modems, out errorMessage))
			{
				// Exactly one driver on the port is required; zero or several are reported as
				// different errors.
				if(_modems.Length == 1) 
					return this.openModem(_modems[0], out errorMessage);
				else if(_modems.Length == 0)
				{
					errorMessage = error.Report(RASError.MODEM_NOT_FOUND_ON_PORT, "PORT", portName);
					return false;
				}
				else
				{
					errorMessage = error.Report(RASError.MULTIPLE_MODEMS_ON_PORT, "PORT", portName);
					return false;		
				}
			}
			else
			{
				errorMessage = error.Report(RASError.COULD_NOT_GET_MODEMNAMES, "PORT", portName, "MSG", errorMessage);
				return false;
			}
		}

		public bool openModem(string modemName, out string errorMessage)
		{
			// Cleared first so a failed lookup leaves the modem unopened, although the fields from
			// an earlier successful open are not reset.
			opened = false;
			string[] _modemnames;
			return this.getModemNames(modemName, "", true, out _modemnames, out errorMessage);
		}

		public bool setModemInitString(string initstring, out string errorMessage)
		{
			if(opened)
			{
				// Stores the string as the driver's UserInit value under the key saved when the
				// modem was opened.
				return OzRegistry.SaveValue(this.registryKey, "UserInit", initstring, out errorMessage);
			}
			else
			{
				errorMessage = error.Report(RASError.MODEM_NOT_OPEN);
				return false;
			}
		}

		public void setModemDialString(string dialstring)
		{
			this.dialString = dialstring;
		}

		public bool createPhoneBookFile(string pbkFileName, out string errorMessage)
		{
			// Template for a phonebook entry named MMS, the same entry name updatePhoneBookEntry
			// edits; the bracketed tokens are filled from this instance's fields.
			string _pbk = @"[MMS]
Encoding=1
Type=1
AutoLogon=0
UseRasCredentials=1
DialParamsUID=
Guid=
BaseProtocol=1
VpnStrategy=0
ExcludedProtocols=3
LcpExtensions=1
DataEncryption=8
SwCompression=1
NegotiateMultilinkAlways=0
SkipNwcWarning=0
SkipDownLevelDialog=0
SkipDoubleDialDialog=0
DialMode=1
DialPercent=75
DialSeconds=120
HangUpPercent=10
HangUpSeconds=120
OverridePref=15
RedialAttempts=0
RedialSeconds=60
IdleDisconnectSeconds=1200
RedialOnLinkFailure=0
CallbackMode=0
CustomDialDll=
CustomDialFunc=
CustomRasDialDll=
AuthenticateServer=0
ShareMsFilePrint=0
BindMsNetClient=0
SharedPhoneNumbers=1
GlobalDeviceSettings=0
PrerequisiteEntry=
PrerequisitePbk=
PreferredPort=[MODEMPORT]
PreferredDevice=[MODEMNAME]
PreviewUserPw=1
PreviewDomain=0
PreviewPhoneNumber=1
ShowDialingProgress=1
ShowMonitorIconInTaskBar=1
CustomAuthKey=-1
AuthRestrictions=632
TypicalAuth=1
IpPrioritizeRemote=0
IpHeaderCompression=1
IpAddress=0.0.0.0
IpDnsAddress=0.0.0.0
IpDns2Address=0.0.0.0
IpWinsAddress=0.0.0.0
IpWins2Address=0.0.0.0
IpAssign=1
IpNameAssign=1
IpFrameSize=1006
IpDnsFlags=0
IpNBTFlags=0
TcpWindowSize=0
UseFlags=1
IpSecFlags=0
IpDnsSuffix=

NETCOMPONENTS=
ms_server=0
ms_msclient=0

MEDIA=serial
Port=[MODEMPORT]
Device=[MODEMNAME]
ConnectBPS=[MODEMSPEED]

DEVICE=modem
PhoneNumber=[PHONENUM]
AreaCode=
CountryCode=36
CountryID=36
UseDialingRules=0
Comment=
LastSelectedPhone=0
PromoteAlternates=0
TryNextAlternateOnFail=1
HwFlowControl=1
Protocol=0
Compression=0
Speaker=1
MdmProtocol=0
";

			// Without an opened modem or a dial string, the tokens are replaced with empty strings
			// and the file is still written.
			_pbk =	_pbk.Replace("[MODEMSPEED]",this.portSpeed).Replace("[MODEMPORT]",this.portName).Replace("[PHONENUM]",this.dialString).Replace("[MODEMNAME]",this.friendlyName);

			try
			{
				CyneTraStrings.OzSaveFile(pbkFileName, _pbk);
				errorMessage = "";
				return true;
			}
			catch(Exception exc)
			{	
				errorMessage = error.Report(RASError.CANNOT_SAVE_FILE, "FILENAME", pbkFileName, "MSG", exc.Message);
				return false;
			}
		}


		public bool updatePhoneBookEntry(string lpszPhonebook, bool setDefaultGW, out string errorMessage)
		{
			errorMessage = "";
			try
			{

				uint dwRet = 0;
				int dwEntryInfoSize = 0;
				int cb = 0;

				IntPtr lpRasEntry = IntPtr.Zero;
				IntPtr lpEntryInfoBuffer = IntPtr.Zero;

				Ras.RASENTRY rasEntry = new Ras.RASENTRY();
				int rasEntrySize = System.Runtime.InteropServices.Marshal.SizeOf(rasEntry);
			

				// This first call, with no buffer, only reports in dwEntryInfoSize the size the
				// entry needs.
				dwRet = Ras.RasGetEntryProperties(lpszPhonebook, "MMS", IntPtr.Zero, ref dwEntryInfoSize, 0, cb);

				// The size field holds the structure size; the buffer holds the needed size, and at least the structure
				rasEntry.dwSize = rasEntrySize;
				IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(Math.Max(dwEntryInfoSize, rasEntrySize));
				System.Runtime.InteropServices.Marshal.StructureToPtr(rasEntry, buffer, false);

				// Get the initial data for the existing phone book entry
				dwRet = Ras.RasGetEntryProperties(lpszPhonebook, "MMS", buffer, ref dwEntryInfoSize, 0, cb);
				System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, rasEntry);

				// Set Assign default Gw
				if(!setDefaultGW)
				{
					// OR-ing the flag in and then XOR-ing it out clears just that bit, whatever
					// its earlier state, and leaves the other option bits alone. When setDefaultGW
					// is true, the entry is written back as it was read.
					rasEntry.dwfOptions = (rasEntry.dwfOptions | (uint)Ras.dwfOption.RASEO_RemoteDefaultGateway) ^ (uint)Ras.dwfOption.RASEO_RemoteDefaultGateway;
					rasEntry.dwRedialCount = 0;
				}
				
				// Write initial structure to buffer
				System.Runtime.InteropServices.Marshal.StructureToPtr(rasEntry, buffer, true);
			
				// Update our entry
				dwRet = Ras.RasSetEntryProperties(lpszPhonebook, "MMS", buffer, dwEntryInfoSize, 0, cb);

				// A nonzero code from the set call is reported with its number and translated
				// text. Exceptions from marshaling or from the calls go to the catch, which
				// reports an empty code.
				if(dwRet != 0)
				{
					errorMessage = error.Report(RASError.CANNOT_UPDATE_PHONEBOOK_ENTRY, "FILENAME", lpszPhonebook, "ERRORCODE", dwRet.ToString(), "ERRORMSG", rasErrorTranslator.getRasErrorString(dwRet));
					return false;
				}
			
				return true;
			}
			catch(Exception exc)
			{
				errorMessage = error.Report(RASError.CANNOT_UPDATE_PHONEBOOK_ENTRY, "FILENAME", lpszPhonebook, "ERRORCODE", "", "ERRORMSG", exc.Message);
				return false;

			}
		}
	} // end RASModem
}

/*
 * Turns text commands into calls on a device object: serial-port settings (baud rate, parity) and
 * the slave ID. Each In method tries its handlers in a fixed order, and the first handler whose
 * regex matches calls the matching interface method and yields Processed; otherwise the result is
 * Ignored. Every handler locks on the target object while it matches and calls, and all matching
 * is case-insensitive and culture-invariant. The same file also declares two attribute-only type
 * selectors and the transmission mode enum.
 */
using System.IO.Ports;

namespace Ozeki {
	public class OzMH_SerialPortParams {
		/// <summary>
		/// The checks run in a fixed order and stop at the first match, so a later handler is never
		/// reached once an earlier pattern accepts the text.
		/// </summary>
		public static OzProcResult In(IOzMH_SerialPortParams c, string stringRep, OzMessage msg) {
			if (handle_ReadBaudRate(c, stringRep, msg)) return OzProcResult.Processed;
			if (handle_SetBaudRate(c, stringRep, msg)) return OzProcResult.Processed;
			if (handle_ReadParity(c, stringRep, msg)) return OzProcResult.Processed;
			if (handle_SetParity(c, stringRep, msg)) return OzProcResult.Processed;
			return OzProcResult.Ignored;
		}

		/// <summary>
		/// Entries are separated by CRLF and use &lt;B&gt; tags so a caller can show them as
		/// markup.
		/// </summary>
		public static string GetHelp() {
			return "<B>getBaudRate</B> - Read the baud rate of the device" + "\r\n" + "<B>setBaudRate,9600</B> - Set the baud rate of the device to 9600 bps (if the device supports it)" + "\r\n" + "<B>getParity</B> - Read the parity of the device" + "\r\n" + "<B>setParity,none</B> - Set the parity of the device to none [valid values: none, odd, even]";
		}

		static bool handle_ReadBaudRate(IOzMH_SerialPortParams c, string stringRep, OzMessage msg) {
			// Any other code that locks on the same object waits until the match and the interface
			// call have both finished.
			lock (c) {
				if (isMatch(stringRep, @"^getBaudRate$")) {
					c.ReadBaudRate(msg);
					return true;
				}
				return false;
			}
		}

		static bool handle_SetBaudRate(IOzMH_SerialPortParams c, string stringRep, OzMessage msg) {
			lock (c) {
				// Because the pattern uses *, "setBaudRate," also matches. That empty group
				// reaches int.Parse, which throws rather than returning false; a digit string
				// beyond the int range throws the same way.
				string pattern = @"^setBaudRate,([0-9]*)$";
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(stringRep, pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (m.Success) {
					int val = int.Parse(m.Groups[1].ToString());
					c.SetBaudRate(msg, val);
					return true;
				}
				return false;
			}
		}

		static bool handle_ReadParity(IOzMH_SerialPortParams c, string stringRep, OzMessage msg) {
			lock (c) {
				if (isMatch(stringRep, @"^getParity$")) {
					c.ReadParity(msg);
					return true;
				}
				return false;
			}
		}

		static bool handle_SetParity(IOzMH_SerialPortParams c, string stringRep, OzMessage msg) {
			lock (c) {
				// The pattern limits the value to these three words, but IgnoreCase lets
				// "setParity,ODD" match, and the text is passed on as typed, here "ODD".
				string pattern = @"^setParity,(none|odd|even)$";
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(stringRep, pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (m.Success) {
					string val = m.Groups[1].ToString();
					c.SetParity(msg, val);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true on the first pattern that matches. With no patterns at all, it returns
		/// false.
		/// </summary>
		static bool isMatch(string stringRep, params string[] patterns) {
			foreach (string pattern in patterns) {
				bool isIn = System.Text.RegularExpressions.Regex.Match(stringRep, pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
				if (isIn) return true;
			}
			return false;
		}
	}

	public interface IOzMH_SerialPortParams {
		void ReadBaudRate(OzMessage msg);
		void SetBaudRate(OzMessage msg, int value);
		void ReadParity(OzMessage msg);
		void SetParity(OzMessage msg, string value);
	}

	public class OzMH_SetSlaveID {
		public static OzProcResult In(IOzMH_SetSlaveID c, string stringRep, OzMessage msg) {
			if (handle_ReadSlaveID(c, stringRep, msg)) return OzProcResult.Processed;
			if (handle_SetSlaveID(c, stringRep, msg)) return OzProcResult.Processed;
			return OzProcResult.Ignored;
		}
		public static string GetHelp() {
			return "<B>getSlaveID</B> - Read the slave ID of the device" + "\r\n" + "<B>setSlaveID,1</B> - Set the slave ID of the device to 1 [valid values: 1-247]";
		}

		static bool handle_ReadSlaveID(IOzMH_SetSlaveID c, string stringRep, OzMessage msg) {
			lock (c) {
				if (isMatch(stringRep, @"^getSlaveID$")) {
					c.ReadSlaveID(msg);
					return true;
				}
				return false;
			}
		}

		static bool handle_SetSlaveID(IOzMH_SetSlaveID c, string stringRep, OzMessage msg) {
			lock (c) {
				// IgnoreCase lets the help text's "setSlaveID" match this capitalised pattern, and
				// + requires at least one digit.
				string pattern = @"^SetSlaveID,([0-9]+)$";
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(stringRep, pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (m.Success) {
					byte val;
					// Rejecting here makes In fall through to Ignored. For example,
					// "setSlaveID,300" fails TryParse because it is above 255, and
					// "setSlaveID,250" fails the next check, so values 0 through 247 reach
					// SetSlaveID.
					if (!byte.TryParse(m.Groups[1].ToString(), out val)) return false;
					if (val > 247) return false;
					c.SetSlaveID(msg, val);
					return true;
				}
				return false;
			}
		}

		static bool isMatch(string stringRep, params string[] patterns) {
			foreach (string pattern in patterns) {
				bool isIn = System.Text.RegularExpressions.Regex.Match(stringRep, pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
				if (isIn) return true;
			}
			return false;
		}
	}

	public interface IOzMH_SetSlaveID {
		void ReadSlaveID(OzMessage msg);
		void SetSlaveID(OzMessage msg, byte newSlaveID);
	}

	/// <summary>
	/// Both selectors hold only attributes, so their behaviour comes from OzTypeSelector_Reg with
	/// the given type argument.
	/// </summary>
	[OzA_NiceTypeName("Modbus connections", ShortName = "Connections"), OzA_FormHeader(DescriptionLabel = "Please select the Modbus connectoin type you wish to install.")]
	public class  OzGPC_TypeSelector_ModbusConnections : OzTypeSelector_Reg<OzC_ModbusConn> { }

	[OzA_NiceTypeName("Modbus devices", ShortName = "Devices"), OzA_FormHeader(DescriptionLabel = "Please select the Modbus connection type you wish to install.")]
	public class OzGPC_TypeSelector_ModbusDevices : OzTypeSelector_Reg<OzC_ModbusDev> { }

	public enum OzModbusTransitionMode {
		/// <summary>
		/// The attribute text supplies the display name shown for each mode.
		/// </summary>
		[OzA_NiceTypeName("RTU (binary)")]
		RTU,
		[OzA_NiceTypeName("ASCII (text)")]
		ASCII
	}
}

/*
 * Combo box of the detected serial ports; its setter maps a bare port name such as COM4 onto the
 * matching display entry, so a stored name selects an existing option.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzGPC_ComboSerialPortList : OzGPC_ComboBox<string>
	{
		public OzGPC_ComboSerialPortList() : base(null, null, OzSerialPortList.GetPortList())
		{
		}

		public OzGPC_ComboSerialPortList(string name, string nulloption = null) : base(name, nulloption, OzSerialPortList.GetPortList())
		{
		}

		protected override string setValue(string value)
		{
			value = findOption(value);
			return base.setValue(value);
		}		

		/// <summary>
		/// Options are checked in order, and the first one that equals the value, or whose
		/// extracted port name equals it ignoring case, decides. For example, "com4" picks "USB
		/// Serial Port (COM4)". With no match the value passes through unchanged.
		/// </summary>
		private string findOption(string value)
		{
			foreach (var option in Options)
			{
				var t = option.Object.ToString();
				if (t == value) return value;
				if (OzSerialPortList.extractPortName(t).ToLowerInvariant() == value.ToLowerInvariant()) return t;
			}
			return value;
		}

		public void RefreshPortList()
		{
			List<string> ports = OzSerialPortList.GetPortList().ToList();
			Options.Clear();
			ports.Sort();
			foreach (string port in ports)
			{
				AddOption(port);
			}
		}
	}
}

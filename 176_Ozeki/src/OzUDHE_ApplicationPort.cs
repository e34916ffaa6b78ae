/*
 * Application port element with IEI 5, holding 16-bit destination and source ports.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzUDHE_ApplicationPort", Namespace = "Ozeki")]
	public class OzUDHE_ApplicationPort : OzUDHE {
		public const int WdpPortDefault = 0;
		public const int IeiApplicationPort = 5;
		[DataMember]
		public int SourcePort { get; set; }
		[DataMember]
		public int DestinationPort { get; set; }

		/// <summary>
		/// Four bytes, destination then source, high byte first; e.g. destination 2948 (0x0B84) and
		/// source 0 give 0B 84 00 00. Bits above 16 are dropped, and the setter ignores values not
		/// exactly four bytes long.
		/// </summary>
		public override byte[] IEIValue {
			get {
				byte dh = (byte)((DestinationPort & 0xFF00) >> 8);
				byte dl = (byte)((DestinationPort & 0xFF));
				byte sh = (byte)((SourcePort & 0xFF00) >> 8);
				byte sl = (byte)((SourcePort & 0xFF));
				return new byte[] { dh, dl, sh, sl };
			}
			set {
				if(value.Length==4) {
					int dh=value[0];
					int dl=value[1];
					int sh=value[2];
					int sl=value[3];
					DestinationPort=(dh<<8)+dl;
					SourcePort=(sh<<8)+sl;
				}
			}
		}
		public OzUDHE_ApplicationPort() : this(WdpPortDefault, WdpPortDefault) { }
		public OzUDHE_ApplicationPort(int destinationPort) : this(WdpPortDefault, destinationPort) { }
		public OzUDHE_ApplicationPort(int sourcePort, int destinationPort) {
			IEI = IeiApplicationPort;
			SourcePort = sourcePort;
			DestinationPort = destinationPort;
		}
		public override string ToString() {
			return "Source port: " + SourcePort.ToString() + ", Destination port: " + DestinationPort.ToString();
		}
	}
}

/*
 * Command PDU type that only adds a description of what SMS-COMMAND is for.
 */
using Ozeki;

namespace Ozeki {
	public class OzSMSPDU_MO_SMS_COMMAND:OzPDU_SMS {
		public override string GetDescription() {
			return "SMS-COMMAND may be used to query for a message buffered in the SMSC, to modify its parameters or to delete it.";
		}
	}
}

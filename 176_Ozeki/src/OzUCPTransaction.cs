/*
 * Holds a UCP PDU and a time stamp, both public and mutable.
 */
using System;

namespace Ozeki
{
	internal class OzUCPTransaction
	{
		public OzPDU_UCP pdu;
		public DateTime timeStamp;
	}
}

/*
 * Event arguments that let throttling handlers decide what happens to a PDU. The error arguments
 * default to blocking the PDU, and the relevance arguments default to counting it.
 */
using System;
using Ozeki;

namespace Ozeki
{
	public class OzPDUArgsThrottlingError : EventArgs
	{
		public Object PDU;
		public bool LetThrough;

		public OzPDUArgsThrottlingError(Object pdu)
		{
			PDU = pdu;
			LetThrough = false;
		}
	}





    public class OzPDUArgsThrottlingRelevant : EventArgs
    {
        public Object PDU;
        public bool IsRelevant;

        public OzPDUArgsThrottlingRelevant(Object pdu)
        {
            PDU = pdu;
            IsRelevant = true;
        }
    }
}

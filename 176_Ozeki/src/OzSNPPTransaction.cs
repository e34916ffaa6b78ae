/*
 * Pairs an SNPP PDU with a timestamp and defines equality on the two together.
 */
using System;


namespace Ozeki
{
    class OzSNPPTransaction
    {
        #region PUBLIC_FIELDS
        //------------------------------------------------------------------------------
        public OzPDU_SNPP PDU;
        public DateTime TimeStamp;
        #endregion

        #region OVERRIDES
        //------------------------------------------------------------------------------
        public override bool Equals(object obj)
        {
            if (!(obj is OzSNPPTransaction)) return false;
            OzSNPPTransaction other = obj as OzSNPPTransaction;
            // Equal when the PDU fields compare equal with == and the timestamps match exactly.
            return (PDU == other.PDU && TimeStamp == other.TimeStamp);
        }
        #endregion

    }
}

/*
 * Holds one CIMD2 PDU together with the time it was stamped.
 */
using System;

namespace Ozeki
{
    class OzCIMD2Transaction
    {
        public OzPDU_CIMD2 PDU;
        public DateTime TimeStamp;       
    }
}

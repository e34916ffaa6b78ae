using System;                               // DateTime
using System.Collections.Generic;           // Dictionary (et al)
using CyneTra;

namespace ozConnectionAPI {

    /// <summary>
    /// The value 1 is unused; StatusString shows any value not listed here as unknown.
    /// </summary>
    public enum DeliveryStatus {
        DELIVERY_UNKNOWN = 0,       // delivery state unknown
        DELIVERED_TO_HANDSET = 2,   // delivered to handset
        DELIVERY_FAILED = 3,        // failed (see report)
        DELIVERY_ENROUTE = 4,       // on route (see report)
        DELIVERY_EXPIRED = 5        // expired (see report)
    }             
}

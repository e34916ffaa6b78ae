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
        DELIVERY_EXPIRED = 5,       // expired (see report)

        // the names the connections of other API versions use for the same states
        Unknown = DELIVERY_UNKNOWN,
        Delivered = DELIVERED_TO_HANDSET,
        DELIVERED = DELIVERED_TO_HANDSET,
        OZ_DELIVERY_STATUS_OK = DELIVERED_TO_HANDSET,
        Failed = DELIVERY_FAILED,
        NotAccepted = DELIVERY_FAILED,
        Error = DELIVERY_FAILED,
        MessageRejected = DELIVERY_FAILED,
        OZ_DELIVERY_STATUS_FAILED = DELIVERY_FAILED,
        MessageWasSent = DELIVERED_TO_HANDSET,
        TemporaryError = DELIVERY_FAILED,
        Accepted = DELIVERY_ENROUTE,
        Pending = DELIVERY_ENROUTE,
        MessageIsPending = DELIVERY_ENROUTE,
        MessageExpired = DELIVERY_EXPIRED
    }             
}

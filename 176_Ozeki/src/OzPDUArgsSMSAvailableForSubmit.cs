/*
 * Carries an SMPP PDU offered for submission together with a reject reason that starts as
 * ESME_ROK, which a handler receiving these args can overwrite.
 */
using System;
using Ozeki;
using Ozeki.Smpp;

namespace Ozeki
{

    public class OzPDUArgsSMSAvailableForSubmit : EventArgs
    {
        /// <summary>The PDU available for submit.</summary>
        public OzPDU_Smpp PDU;
        /// <summary>The reason of rejection.</summary>
        public OzSmpp_CommandStatus.StatusName RejectReason;

        public OzPDUArgsSMSAvailableForSubmit(OzPDU_Smpp pdu)
        {
            this.PDU = pdu;
            RejectReason = OzSmpp_CommandStatus.StatusName.ESME_ROK;
        }

    }
}

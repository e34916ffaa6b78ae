/*
 * Event arguments carrying a message delivery task plus result and message strings that default to
 * empty; only this class can set its properties.
 */
using System;

namespace Ozeki
{
    public class OzEnvelopeDeliveryArgs : EventArgs
    {
        public OzMessageDeliveryTask DeliveryTask { get; private set; }
        public string Result { get; private set; }
        public string Message { get; private set; }

        public OzEnvelopeDeliveryArgs(OzMessageDeliveryTask info, string result = "", string message = "")
        {
            this.DeliveryTask = info;
            this.Result = result;
            this.Message = message;
        }
    }
}

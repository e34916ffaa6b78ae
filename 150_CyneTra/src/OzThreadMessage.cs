using System;

namespace CyneTra
{
    /// <summary>
    /// A task posted to an OzThreadModule: an id and two parameters, handled by the module's
    /// OnMessage on its own thread.
    /// </summary>
    public class OzThreadMessage
    {
        public object Sender;
        public int MessageId;
        public object MessageParam1;
        public object MessageParam2;
        public DateTime CreatedTimeStamp = DateTime.Now;

        public OzThreadMessage(object sender, int messageId, object messageParam1, object messageParam2)
        {
            Sender = sender;
            MessageId = messageId;
            MessageParam1 = messageParam1;
            MessageParam2 = messageParam2;
        }
    }
}

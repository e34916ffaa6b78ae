using System;

namespace Ozeki
{
    /// <summary>
    /// A message being sent by the SAR layer: its delivery task and the PDUs it was cut into.
    /// It carries the message's ID, so the outstanding-envelope store finds it by either.
    /// </summary>
    public class OzMessageWithPDUList
    {
        public OzMessageDeliveryTask Task { get; private set; }
        public OzSMSPDUList PDUList { get; set; }
        public DateTime SubmitStartedTimeStamp { get; set; }

        public OzMessage Msg
        {
            get { return Task == null ? null : Task.Message; }
        }

        public string ID
        {
            get { return Msg == null ? null : Msg.ID; }
        }

        public OzMessageWithPDUList(OzMessageDeliveryTask task)
        {
            Task = task;
        }

        public override string ToString()
        {
            return Msg == null ? "" : Msg.ToString();
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One line of a message's delivery history: what happened and when it was recorded.
    /// </summary>
    [DataContract(Name = "OzMessageDeliveryEvent", Namespace = "Ozeki")]
    public class OzMessageDeliveryEvent
    {
        [DataMember] public DateTime Time;
        [DataMember] public string Text;

        public OzMessageDeliveryEvent(string text)
        {
            Time = OzDateTime.Now;
            Text = text;
        }

        public override string ToString()
        {
            return Time.ToString("yyyy-MM-dd HH:mm:ss") + " " + Text;
        }

        public OzGPC ToGPC()
        {
            return new OzGPC_Label(ToString());
        }
    }
}

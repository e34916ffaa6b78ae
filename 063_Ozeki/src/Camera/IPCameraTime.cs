/*
 * Holds a camera time of day as hour, minute and second integers, serialized through DataContract.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "IPCameraTime", Namespace = "Ozeki.Camera")]
    public class IPCameraTime
    {
        [DataMember]
        public int Hour { get; private set; }
        [DataMember]
        public int Minute { get; private set; }
        [DataMember]
        public int Second { get; private set; }

        public IPCameraTime()
        {
        }

        /// <summary>
        /// Values are stored without range checks; the parameterless constructor leaves all three
        /// at 0.
        /// </summary>
        public IPCameraTime(int hour, int minute, int second)
        {
            Hour = hour;
            Minute = minute;
            Second = second;
        }
    }
}

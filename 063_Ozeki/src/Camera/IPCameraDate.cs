/*
 * Holds a camera calendar date as plain year, month and day integers, serialized through
 * DataContract.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "IPCameraDate", Namespace = "Ozeki.Camera")]
    public class IPCameraDate
    {
        [DataMember]
        public int Year { get; private set; }
        [DataMember]
        public int Month { get; private set; }
        [DataMember]
        public int Day { get; private set; }

        public IPCameraDate()
        {
        }

        /// <summary>
        /// Values are stored without range checks, so a month of 13 or a day of 0 is kept as given.
        /// </summary>
        public IPCameraDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }
    }
}

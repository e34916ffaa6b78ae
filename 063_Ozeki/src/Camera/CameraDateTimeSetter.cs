/*
 * Holds a date, a time and a time zone for a camera, serialized through DataContract; UTCTime,
 * UTCDate and TimeZoneInfo are data members, while DayLigthtSavingMode is internal and not
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraDateTimeSetter", Namespace = "Ozeki.Camera")]
    public class CameraDateTimeSetter
    {
        /// <summary>
        /// Not a DataMember, so it reads false after DataContract deserialization.
        /// </summary>
        internal bool DayLigthtSavingMode { get; set; }
        [DataMember]
        public IPCameraTime UTCTime { get; set; }
        [DataMember]
        public IPCameraDate UTCDate { get; set; }
        [DataMember]
        public TimeZoneInfo TimeZoneInfo { get; set; }

        /// <summary>
        /// Leaves UTCTime and UTCDate null.
        /// </summary>
        public CameraDateTimeSetter()
        {
        }

        /// <summary>
        /// Both parts start as zero-filled objects, so neither is null after this constructor.
        /// </summary>
        public CameraDateTimeSetter(bool dayLightSavingMode)
        {
            DayLigthtSavingMode = dayLightSavingMode;

            UTCTime = new IPCameraTime();
            UTCDate = new IPCameraDate();
        }
    }
}

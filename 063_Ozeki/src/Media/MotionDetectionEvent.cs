using System;

namespace Ozeki.Media
{
    /// <summary>
    /// This class provides motion detection event with basic elements.
    /// </summary>
    public class MotionDetectionEvent : EventArgs
    {
        /// <summary>
        /// Constructor for the Motion Detection event.
        /// </summary>
        /// <param name="detection">True, if motion has been detected.</param>
        public MotionDetectionEvent(bool detection)
        {
            // This is true when motion starts and false when it stops. The detector raises it only
            // on those changes.
            Detection = detection;
        }

        /// <summary>
        /// True, if the event happens.
        /// </summary>
        public bool Detection { get; private set; }
    }
}

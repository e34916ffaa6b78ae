using System.Drawing;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is a wrapper for CalibrationData.
    /// </summary>
    public class CalibrationData
    {
        /// <summary>
        /// The constant of the calibration.
        /// </summary>
        public double Constant { get; set; }
        /// <summary>
        /// Indicates if the system is calibrated or not.
        /// </summary>
        public bool IsCalibrated { get; set; }
        /// <summary>
        /// The coordinates of the detected point.
        /// </summary>
        public Point DetectedPoint { get; set; }
    }
}

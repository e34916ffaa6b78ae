using System.Globalization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// Describes an orientation.
    /// </summary>
    public class OzOrientationData
    {
        /// <summary>
        /// Compass direction that the device (mobile phone, tablet, etc.) is pointing at in respect 
        /// of the Earth's magnetic north pole.
        /// Range: -360 <= _azimuth < 360.
        /// </summary>
        public double Azimuth;

        /// <summary>
        /// Tilt of the device (i.e. mobile phone, tablet, etc.) measured as rotation around the x-axis.
        /// Range: -180 <= _pitch < 180
        /// </summary>
        public double Pitch;

        /// <summary>
        /// Same as pitch, but measured as the rotation around the y-axis.
        /// range: -90 <= _roll < 90
        /// </summary>
        public double Roll;

        /// <summary>
        /// Constructor
        /// </summary>
        public OzOrientationData() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="azimuth"></param>
        /// <param name="pitch"></param>
        /// <param name="roll"></param>
        public OzOrientationData(double azimuth, double pitch, double roll)
        {
            Azimuth = azimuth;
            Pitch = pitch;
            Roll = roll;
        }

        /// <summary>
        /// Gets an XYZ representative string.
        /// </summary>
        /// <returns></returns>
        public string ToXYZString()
        {
            // Axes are written in x, y, z order, the reverse of the constructor's argument order.
            return string.Format(CultureInfo.InvariantCulture, "x:{0};y:{1};z:{2}", Pitch, Roll, Azimuth);
        }

        /// <summary>
        /// Parses an XYZ text and returns an <see cref="OzOrientationData"/>
        /// </summary>
        /// <param name="text"></param>
        public static OzOrientationData Parse(string text)
        {
            try
            {
                // The pattern is anchored only at the start, so trailing text is allowed; commas
                // are matched by the pattern but rejected by the invariant-culture number parse.
                Regex regex = new Regex(@"^x:([-0-9,.]*);y:([-0-9,.]*);z:([-0-9,.]*)");
                Match match = regex.Match(text);
                if (!match.Success)
                {
                    return null;
                }

                string pitchS = match.Groups[1].Value;
                string rollS = match.Groups[2].Value;
                string azimuthS = match.Groups[3].Value;
                double pitch = double.Parse(pitchS, NumberStyles.Float, CultureInfo.InvariantCulture);
                double roll = double.Parse(rollS, NumberStyles.Float, CultureInfo.InvariantCulture);
                double azimuth = double.Parse(azimuthS, NumberStyles.Float, CultureInfo.InvariantCulture);

                return new OzOrientationData(azimuth, pitch, roll);
            }
            catch
            {
                // Any parse failure, including an empty or malformed number, yields null instead
                // of an exception.
                return null;
            }
        }
    }
}

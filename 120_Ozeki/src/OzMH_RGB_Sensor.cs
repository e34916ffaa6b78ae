using System.Linq;

namespace Ozeki
{
    /// <summary>Message handling module for IOzMH_RGB_Sensor.</summary>
    public class OzMH_RGB_Sensor
    {
        /// <summary>Check if the Sensed RGB value has a significant change from the previous reading.</summary>
        static public bool IsSignificantChange(IOzMH_RGB_Sensor c, OzRgbData value, OzRgbData previousReading)
        {
            // Each channel has its own tolerance. A reading counts as changed when any one channel
            // leaves previous ± threshold. Landing exactly on a band edge does not count.
            var significantChangeThreshold = c.GetSignificantChangeThreshold();

            // Example: previous Red 100 with a Red threshold of 5 means only values below 95 or
            // above 105 trigger.
            if (value.Red   < previousReading.Red   - significantChangeThreshold.Red   ||
                value.Red   > previousReading.Red   + significantChangeThreshold.Red   ||
                value.Green < previousReading.Green - significantChangeThreshold.Green ||
                value.Green > previousReading.Green + significantChangeThreshold.Green ||
                value.Blue  < previousReading.Blue  - significantChangeThreshold.Blue  ||
                value.Blue  > previousReading.Blue  + significantChangeThreshold.Blue)
                return true;

            return false;
        }

        /// <summary>Check if the Sensed RGB's value is below the given limit value.</summary>
        static public bool IsBelow(IOzMH_RGB_Sensor c, OzRgbData value, OzRgbData previousReading)
        {
            // This fires only on the downward crossing of a limit: the previous reading must be at
            // or above it and the new one below it. A value that stays below does not fire again.
            var limitValue = c.GetBelowLimit();

            if (value.Red < limitValue.Red && previousReading.Red >= limitValue.Red)
                return true;

            if (value.Green < limitValue.Green && previousReading.Green >= limitValue.Green)
                return true;

            if (value.Blue < limitValue.Blue && previousReading.Blue >= limitValue.Blue)
                return true;

            return false;
        }

        /// <summary>Check if the Sensed RGB's value is above the given limit value.</summary>
        static public bool IsAbove(IOzMH_RGB_Sensor c, OzRgbData value, OzRgbData previousReading)
        {
            // This is the mirror of IsBelow. It fires once when a channel rises from at or below
            // the limit to above it.
            var limitValue = c.GetAboveLimit();

            if (value.Red > limitValue.Red && previousReading.Red <= limitValue.Red)
                return true;

            if (value.Green > limitValue.Green && previousReading.Green <= limitValue.Green)
                return true;

            if (value.Blue > limitValue.Blue && previousReading.Blue <= limitValue.Blue)
                return true;

            return false;
        }
    }
}

/*
 * Maps each OzWebSpeechSpeedEnum step to a rate number: Speed0 gives 1, each positive step adds
 * 0.1 up to 1.9, and each negative step takes 0.2 off down to 0.2.
 */
namespace Ozeki
{
    /// <summary>
    /// Used for getting the speech speed. 
    /// </summary>
    public class OzWebSpeechSpeed
    {
        /// <summary>
        /// Gets the <see cref="OzWebSpeechSpeedEnum"/> as a rate double.
        /// </summary>
        public static double ConvertEnumToRateDouble(OzWebSpeechSpeedEnum value)
        {
            // For example, Speed3 returns 1.3 and SpeedNegative2 returns 0.6.
            switch (value)
            {
                case OzWebSpeechSpeedEnum.Speed0:
                    return 1;
                case OzWebSpeechSpeedEnum.Speed1:
                    return 1.1;
                case OzWebSpeechSpeedEnum.Speed2:
                    return 1.2;
                case OzWebSpeechSpeedEnum.Speed3:
                    return 1.3;
                case OzWebSpeechSpeedEnum.Speed4:
                    return 1.4;
                case OzWebSpeechSpeedEnum.Speed5:
                    return 1.5;
                case OzWebSpeechSpeedEnum.Speed6:
                    return 1.6;
                case OzWebSpeechSpeedEnum.Speed7:
                    return 1.7;
                case OzWebSpeechSpeedEnum.Speed8:
                    return 1.8;
                case OzWebSpeechSpeedEnum.Speed9:
                    return 1.9;
                // Slower steps move by 0.2, twice the 0.1 spacing of the faster steps, so only
                // four of them fit above zero.
                case OzWebSpeechSpeedEnum.SpeedNegative1:
                    return 0.8;
                case OzWebSpeechSpeedEnum.SpeedNegative2:
                    return 0.6;
                case OzWebSpeechSpeedEnum.SpeedNegative3:
                    return 0.4;
                case OzWebSpeechSpeedEnum.SpeedNegative4:
                    return 0.2;
                // Any value without a case, such as an integer cast outside the enum, falls back
                // to 1, the same as Speed0.
                default:
                    return 1;
            }
        }
    }
}

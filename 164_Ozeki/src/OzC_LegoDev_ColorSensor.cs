using System;

using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// To the Lego Mindstorm robots you can connect numerous sensors. This device allows you to attach a color sensor to your robot.  As its name suggests it allows you to measure the color of the surface in front of it or the intensity of light its recieves. It is a very popular light-up add-on to the Lego kit. 
    /// </summary>
    [OzA_NiceTypeName("Color Sensor",ShortName="Color"), 
        OzA_Icon("EV3_ColourSensor_TypeIcon.svg",Mini16x16="EV3_ColourSensor.svg"),
        OzA_FormHeader(DescriptionLabel = "Configure your color sensor. Select a color mode to detect colors or light intensity."),
        OzA_Description("This is the color sensor of the Lego brick. Using different modes, you may evaluate the color of an object, detect light intensity to follow a black line around an obstacle course, or follow a light source."),
     DataContract(Namespace="Ozeki",Name = "OzC_LegoDev_ColorSensor")]
    public class OzC_LegoDev_ColorSensor:OzC_LegoSensor
    {
        public OzConfigOfCLegoColorSensor ConfigOfColorSensor
        {
            get { return ConfigOfCLegoSensor as OzConfigOfCLegoColorSensor; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfCLegoColorSensor();
        }

        /// <summary>
        /// The sensor mode byte sent to the brick is the numeric value of the configured
        /// OzLegoColorMode.
        /// </summary>
        protected override void UpdateSensorMode()
        {
            Mode = (byte)ConfigOfColorSensor.ColorMode;
        }

        public override string GetSensorMode()
        {
            return ConfigOfColorSensor.ColorMode.ToString();
        }

        /// <summary>
        /// The mode in the reply decides the format. Light modes report the 0 to 100 number as is,
        /// and color mode reports a name. An unknown mode leaves the response empty.
        /// </summary>
        protected override bool OnDataReceived(byte[] bytes)
        {
            byte type;
            byte mode;
            float value;
            if (!TryParseReceivedData(bytes, out type, out mode, out value))
                return false;
            int intValue = (int)value;
            OzLegoColorMode colorMode = (OzLegoColorMode)mode;
            string modeString = colorMode.ToString();
            string responseString = String.Empty;
            switch (colorMode)
            {
                case OzLegoColorMode.Reflective:
                case OzLegoColorMode.Ambient:
                    responseString = intValue.ToString();
                    break;
                case OzLegoColorMode.Color:
                    responseString = caseOfColorMode(intValue);
                    break;
                default:
                    break;
            }
            if (SendReadValue(responseString,bytes[0], modeString))
                return true;
            handleMessagePollingResponse(intValue, responseString, modeString);
            return true;
        }

        private string caseOfColorMode(int value)
        {
            string colorString;
            // Only 0 to 7 map to named colors. Any other value is reported as "unknown", and the
            // cast to the color enum is never reached with such a value.
            if (value < 0 || value > 7)
            {
                colorString = "unknown";
                return colorString;
            }
            colorString = OzA_NiceTypeName.Get((OzLegoColorSensorColor)(byte)value);
            return colorString;
        }
    }
}

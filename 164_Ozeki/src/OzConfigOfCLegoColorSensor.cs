using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Sepcial configuration for ColorSensor device. Beyond the Port of the device and the NavigatorKey you are able to change the mode of this sensor between detecting colors or light intensity.
    /// </summary>
    [DataContract(Namespace="Ozeki", Name = "OzConfigOfCLegoColorSensor")]
    public class OzConfigOfCLegoColorSensor:OzConfigOfCLegoSensor
    {
        [DataMember,OzA_Form("ColorMode",
                     Label = "Color mode",
                     Type = typeof(OzGPC_ComboBox_Enum<OzLegoColorMode>),
                     TabPage = "General",
                     GroupBox = "Sensor mode",
                     CSSStyle = "width: 162px;",
                     Popup = "With Color mode set, the sensor evaluates the color of an object and outputs " +
                     "one of the following values: transparent (0), black (1), blue (2), green (3), yellow (4), red (5), white (6), brown (7).\n" +
                     "With Reflected light intensity, the sensor shines an LED and measures the amount of light reflected by nearby surfaces. " +
                     "The block outputs a normalized value (0-100, dark to light).\n" +
                     "With Ambient light intensity, the sensor measures the amount of light in its surroundings. " +
                     "The block outputs a normalized value (0-100, dark to light).")]
        public OzLegoColorMode ColorMode { get; set; }

        /// <summary>
        /// Color mode is set only for newly created configs. Loaded configs keep their stored
        /// value.
        /// </summary>
        protected override void InitLoadedOrCreated3(OzCreateAction createAction)
		{
			if( createAction == OzCreateAction.Created)
            {
                ColorMode = OzLegoColorMode.Color;
            }
        }
    }
}

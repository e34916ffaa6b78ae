using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Configuration class for the <see cref="OzC_OrientationSensor_Web"/>
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_OrientationSensor_Web")]
    public class OzConf_OrientationSensor_Web : OzConf_C_Chat
    {
        /// <summary>
        /// Orientation messages will only be sent if any axes differ by this much since last message.
        /// Value is in degrees.
        /// </summary>
        [DataMember]
        [OzA_Form("OrientationThreshold",
            Label = "Orientation threshold",
            GroupBox = "Sensor",
            TabPage = "General",
            InitParameters = new object[] { /*minvalue*/ 0.1, /*maxvalue*/ 180 },
            Popup = "When changing device orientation, " +
                "the axis values will be updated above this rate on each axis." +
                "Value is in degrees.")]
        public double OrientationThreshold { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzConf_OrientationSensor_Web()
        {
            // Default threshold in degrees; the form limits it to between 0.1 and 180.
            OrientationThreshold = 5.0;
        }
    }
}

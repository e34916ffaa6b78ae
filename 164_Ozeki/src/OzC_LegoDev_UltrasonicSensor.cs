/*
 * Ultrasonic sensor device. It takes its mode from its typed config and turns each received packet
 * into a distance string that is rounded and never negative. That reading, tagged with the mode's
 * name, goes first to SendReadValue. Only if SendReadValue returns false does the polling-response
 * logic run.
 */
using System;
using System.Linq;
using Ozeki.Common;
using System.Runtime.Serialization;
using Ozeki.Ext.HW.SerialPorts;

namespace Ozeki
{
    [OzA_NiceTypeName("Ultrasonic Sensor", ShortName = "Ultrasonic")]
    [OzA_Icon("EV3_Ultrasonic_TypeIcon.svg", Mini16x16 = "EV3_Ultrasonic.svg")]
    [DataContract(Name = "OzC_LegoDev_UltrasonicSensor", Namespace = "Ozeki")]
    [OzA_Description("This is the ultrasonic sensor of the Lego brick. Using this sensor you may measure the distance from the nearest object in centimeters or inches.")]
    [OzA_FormHeader(DescriptionLabel = "Configure your ultrasonic sensor. Please select your preferred unit of measurement.")]
    public class OzC_LegoDev_UltrasonicSensor : OzC_LegoSensor
    {
        /// <summary>
        /// Uses an "as" cast, so the result is null if the config is not an
        /// OzConfigOfCLegoUltrasonicSensor.
        /// </summary>
        public OzConfigOfCLegoUltrasonicSensor ConfigOfUltrasonicSensor
        {
            get
            {
                return ConfigOfCLegoSensor as OzConfigOfCLegoUltrasonicSensor;
            }
        }
        protected override void CreateDefaultConfig()
        {
            // Creates the ultrasonic-specific config, so the ConfigOfUltrasonicSensor cast
            // succeeds for new devices.
            Config = new OzConfigOfCLegoUltrasonicSensor();
        }
        protected override void UpdateSensorMode()
        {
            // The mode byte is the numeric value of the configured UltrasonicMode enum.
            Mode = (byte)ConfigOfUltrasonicSensor.UltrasonicMode;
        }
        public override string GetSensorMode()
        {
            return ConfigOfUltrasonicSensor.UltrasonicMode.ToString();
        }
        protected override bool OnDataReceived(byte[] bytes)
        {
            byte type;
            byte mode;
            float value;
            // A packet that fails to parse still returns true, which marks it handled, but it is
            // otherwise dropped.
            if (!TryParseReceivedData(bytes, out type, out mode, out value))
                return true;

            // Rounds to two decimals, so 12.3456 becomes 12.35.
            double tValue = Math.Round(value, 2);
            string read = processData(tValue);

            OzLegoUltrasonicMode OzLegoUltrasonicMode = (OzLegoUltrasonicMode)mode;
            string OzLegoUltrasonicModeString = OzLegoUltrasonicMode.ToString();

            if (SendReadValue(read, bytes[0], OzLegoUltrasonicModeString))
            {
                return true;
            }

            // Receives the unrounded float together with the rounded string.
            handleMessagePollingResponse(value, read, OzLegoUltrasonicModeString);

            return true;
        }

        private string processData(double value)
        {
            // Negative readings are clamped to zero, so -1.5 is reported as "0". The value is
            // formatted with invariant culture.
            if (value < 0)
            {
                value = 0;
            }

            return CyneTraStrings.FromDoubleInvariant(value);
        }
    }
}

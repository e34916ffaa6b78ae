/*
 * Holds the GSM modem connection's settings as a data contract: fields serialize under their own
 * names and ConfigName supplies each key, so a field rename affects saved data and a key change
 * affects the driver.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the GSM modem connection ("GSMMODEM").
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverGsmModem : ConfigDriver
    {
        [DataMember]
        [ConfigName("ComPort")]
        public string ComPort;

        [DataMember]
        [ConfigName("BaudRate")]
        public BaudRates BaudRate;

        [DataMember]
        [ConfigName("Databits")]
        public Databits Databits;

        [DataMember]
        [ConfigName("HwHandshake")]
        public HwHandshake HwHandshake;

        [DataMember]
        [ConfigName("SwHandshake")]
        public SwHandshake SwHandshake;

        [DataMember]
        [ConfigName("PinCode")]
        public string PinCode;

        [DataMember]
        [ConfigName("SMSCNumber")]
        public string SmscNumber;

        /// <summary>
        /// Field and key differ here: ReadMethod is stored under GsmMethod, and SendMethod below
        /// under GsmSendMethod.
        /// </summary>
        [DataMember]
        [ConfigName("GsmMethod")]
        public GsmMethod ReadMethod;

        [DataMember]
        [ConfigName("GsmSendMethod")]
        public GsmSendMethod SendMethod;

        [DataMember]
        [ConfigName("UssdMethod")]
        public UssdMethod UssdMethod;

        [DataMember]
        [ConfigName("InitString")]
        public string InitString;

        /// <summary>
        /// A bool absent from saved data reads as false.
        /// </summary>
        [DataMember]
        [ConfigName("DeleteAfterRead")]
        public bool DeleteAfterRead;
    }
}

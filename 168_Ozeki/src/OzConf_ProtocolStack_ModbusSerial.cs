/*
 * Serializable settings for the Modbus serial protocol stack: the serial port, the RTU settings
 * and the transition mode, each shown on the General form tab.
 */
using System.Runtime.Serialization;

namespace Ozeki
{

    [System.Serializable]
    [DataContract(Name = "OzConf_ProtocolStack_ModbusSerial", Namespace = "Ozeki")]
    public class OzConf_ProtocolStack_ModbusSerial : OzConf_P
    {

        [DataMember]
        [OzA_Form("SerialConfig", TabPage = "General", GroupBox = "Serial port")]
        public OzConfigOfSerialPortWithPortName SerialConfig { get; set; }

        [DataMember]
        [OzA_Form(TabPage = "General")]
        public OzConf_P_ModbusRTU ModbusRTUConfig { get; set; }

        [DataMember]
        [OzA_Form("Transition mode", TabPage = "General", Type = typeof(OzGPC_ComboBox_Enum<OzModbusTransitionMode>), GroupBox = "Modbus", Label = "Transition mode", Description = "Please specify the transition mode on this Modbus connection.", Popup = "RTU mode is binary, ASCII is text. If you are unsure, please select RTU mode. It is more common than ASCII.")]
        public OzModbusTransitionMode TransitionMode { get; set; }

        /// <summary>
        /// Defaults apply only to newly created configurations: RTU mode and fresh RTU settings.
        /// Loaded ones keep their stored values, and the base initialisation runs afterwards in
        /// both cases.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            if (createAction.Equals(OzCreateAction.Created))
            {
                TransitionMode = OzModbusTransitionMode.RTU;

                ModbusRTUConfig = new OzConf_P_ModbusRTU();
            }

            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// A fixed label, so logging this configuration does not show its serial or RTU values.
        /// </summary>
        public override string ToString()
        {
            return "Modbus protocol stack.";
        }

    }
}

/*
 * Holds the settings of a Modbus relay board: an active-low flag that inverts how on and off map
 * to voltage levels, and the number of relay channels. Both are data members, so they are
 * serialized with the config. InitLoadedOrCreated3 gives them starting values only when a new
 * config is created.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Modbus relay
    /// </summary>
    [OzA_NiceTypeName("Modbus relay")]
    [OzA_FormHeader(DescriptionLabel = "Setup your modbus relay module.")]
    [OzA_Icon("OzDHTController_TypeIcon.svg")]
    [DataContract(Name = "OzConfigOfModbusRelay", Namespace = "Ozeki")]
    public class OzConfigOfModbusRelay : OzConf_CModbusDev
    {
        /// <summary>
        /// Config of normal relay
        /// Get or Set active low setting
        /// </summary>

        [DataMember]
        [OzA_Form("ActiveLow", Label = "Active low", TabPage = "Advanced", GroupBox = "Logic level", GroupBoxHidden = true,
            Description = "The following checkbox can be used to change the behaviour of the switch to active low.\r\n" +
            "                Active low means the levels are inverted, meaning off will set the voltage level to high and on will set the voltage level to low.",
            Popup = "Active high means: logic low input (0) = \"off\", logic high input (1) = \"on\".<br/>Active low means: logic high input (1) = \"off\", logic low input (0) = \"on\".")]
        public bool ActiveLow { get; set; }

        /// <summary>
        /// The channel count is edited with an integer number picker that receives 1, 1 and 32 as
        /// its init parameters. The value is also listed under the name ChannelCount.
        /// </summary>
        [DataMember]
        [OzA_Form("Count", TabPage = "General", Label = "Number of relays", GroupBox = "Channel count",
            Description = "A channel identifies a relay which is an electrically operated switch. Please specify the number of channels on the relay board.",
            Popup = "Please provide the number of relays on your relay board",
            Type = typeof(OzGPC_NumberPickerInt), InitParameters = new object[] { 1, 1, 32 },
            Order = 4)]
        [OzA_List("ChannelCount")]
        public int IntChannelCount { get; set; }

        /// <summary>
        /// Initalization of normal config
        /// </summary>
        protected sealed override void InitLoadedOrCreated3(OzCreateAction createAction)
        {
            // Only a freshly created config gets defaults; a loaded one keeps its deserialized
            // values, so changing these defaults leaves saved configs alone.
            if (createAction == OzCreateAction.Created)
            {
                //Default value for config of normal relay
                ActiveLow = false;
                // A new board starts as active high with two channels.
                IntChannelCount = 2;
            }
        }/////////////////////////////////////////////////////////////////////
    }
}

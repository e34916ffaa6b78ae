/*
 * Holds the pause that Modbus senders wait before each request. The Modbus TCP layer reads it
 * through its nested RTU configuration, and the RTU protocol reads it directly.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// Protocol configuration of the Modbus RTU protocol.
    /// </summary>
    [DataContract(Name = "OzConf_P_ModbusRTU", Namespace = "Ozeki")]
    public class OzConf_P_ModbusRTU : OzConf_P
    {
        /// <summary>
        /// Time between two consezitive modbus requests in milliseconds.
        /// </summary>
        [OzA_Form("Milliseconds", TabPage = "Advanced",
        Label = "Time between requests",
        After = "(milliseconds)",
        GroupBox = "Modbus RTU",
        GroupBoxHidden = true,
        Description = "Please enter the minimum time between two consecutive requests. " +
                      "The system waits for the given milliseconds before sending another request after the previous one.",
        Popup = "Please enter the time in milliseconds. This value should be greater then or equal to 0 and less then 2000",
        Type = typeof(OzGPC_NumberPickerInt),
        InitParameters = new object[] { 1, 0, 200 }, Order = 4)]
        [OzA_List("TimeBetweenRequests")]
        [DataMember]
        public int IntTimeBetweenRequests
        { get; set; }

        /// <summary>
        /// Only a newly created configuration gets the default; a loaded one keeps its stored
        /// value, and the base initialisation runs afterwards in both cases.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                // A value of 30 makes each send pause 30 ms before framing, while 0 disables the
                // pause.
                IntTimeBetweenRequests = 30;
            }

            base.InitLoadedOrCreated(createAction);
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Connection configuration class to store the configuration the standard modbus device.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_CModbusDev", Namespace = "Ozeki")]
    public class OzConf_CModbusDev : OzConf_C_Chat
    {
        /// <summary>
        /// The form picker limits the value to 1–247, with a default of 1.
        /// </summary>
        [DataMember]
        [OzA_Form(
        "Address",
        TabPage = "General",
        GroupBox = "Modbus RS485 device address",
        Description = "This number identifies the device on the modubus line. " +
                      "It's value should be in the range of 1 - 247",
        Popup = "Please provide the modbus address as a decimal number",
        Type = typeof(OzGPC_NumberPickerInt),
        InitParameters = new object[] { 1, 1, 247 })]
        [OzA_List("Address")]
        public int IntAddress
        { get; set; }

        /// <summary>
        /// This method is called to initialize the configuration class.
        /// A newly created configuration gets the address 1.
        /// It calls InitLoadedOrCreated3 at the end.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {   
            // Only new configs get address 1. Loaded ones keep their stored address.
            if (createAction == OzCreateAction.Created)
            {
                IntAddress = 1;
            }

            // Runs for both created and loaded configs, so subclasses initialise in both cases.
            InitLoadedOrCreated3(createAction);
        }

        /// <summary>
        /// This method is called after the InitLoadedOrCreated2.
        /// You can override this method instead of the InitLoadedOrCreated2 
        /// to avoid using the InitLoadedOrCreated2 as a virtual method.
        /// </summary>
        protected virtual void InitLoadedOrCreated3(OzCreateAction createAction)
        {
        }
    }
}

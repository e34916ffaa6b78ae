/*
 * Holds the Lego protocol stack's stored settings: a sensor-polling switch shown on the General
 * tab and a Lego ID. Both get their first values only when the object is newly created. Loaded
 * objects keep the values read from storage.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Libs.Data;

namespace Ozeki
{
    using C = OzConfigOfProtocolStackLegoSerial;

    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConfigOfProtocolStackLegoSerial")]
    public partial class OzConfigOfProtocolStackLegoSerial : OzConf_P
    {
        private const string _legoID = "LEGO_";

        [OzA_Form("EnablePolling", TabPage = "General", GroupBox = "Sensor polling", Type = typeof(OzGPC_CheckBox),
            Label = "", After = "Read data continuously",
            LabelPosition = OzA.LabelPosition.Above,
            Popup = "If you enable this option, your sensors will be queried continuously. Readings will be forwarded to the system as a message when a sensor value changes.",
            Description = "Enable periodic data acquisition to read your sensor data in a loop.")]
        [DataMember]
        public bool EnablePolling { get; set; }

        [DataMember]
        public string LegoID { get; set; }
        
        /// <summary>
        /// Only the Created action assigns values; for other actions the fields stay as they were
        /// loaded.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            if (createAction == OzCreateAction.Created) {
                var guid = CyneTraStrings.CreateGUID();
                // The ID is the prefix plus at most the first 8 characters of a new GUID string,
                // so a GUID string starting "ab12cd34" gives "LEGO_ab12cd34". Math.Min guards
                // against a string shorter than 8.
                LegoID = _legoID + guid.Substring(0, Math.Min(8, guid.Length));
                // New stacks start with polling on.
                EnablePolling = true;
            }
        }

        public override string ToString()
        {
            return "Lego protocol stack.";
        }
    }
}

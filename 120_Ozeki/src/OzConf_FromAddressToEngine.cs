/*
 * Holds the sender-ID settings as a serializable data contract. The form attributes bind each
 * property to a field in one group box on the General tab, and the constructor supplies the
 * defaults.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_FromAddressToEngine", Namespace = "Ozeki")]
    [System.Serializable]
    public class OzConf_FromAddressToEngine : OzManagedItem
    {


        #region private constants
        /// <summary>
        /// Both properties' form attributes use this name, so they appear in the same group box.
        /// </summary>
        private const string groupBoxName = "From address (outgoing)";
        #endregion

        #region properties

        [DataMember]
        [OzA_Form("ReplaceFromAddress", Label = "From", Type = typeof(OzGPC_TextArea),
         LabelPosition = OzA.LabelPosition.Above, TabPage = "General", GroupBox = groupBoxName, GroupBoxHidden = false,
         Order = 90, Description = "Specify the sender address for outgoing messages. "+
          "This can be a phone number for SMS, an e-mail address or any other address you wish to use as the default message sender. If you list multiple addresses, the system will pick a random address from the list.",

        Below = "Examples:<BR>+4411111111; +4422222222<BR>Separate entries with a semicolon.")]
        public string ReplaceFromAddress { get; set; }

        [DataMember]
        [OzA_Form("SetupRouting", Label = "", Type = typeof(OzGPC_CheckBox),
           LabelPosition = OzA.LabelPosition.Above, TabPage = "General", GroupBox = groupBoxName,
           Order = 92, After = "Create inbound routes for the above addresses")]
        public bool SetupRouting { get; set; }
        #endregion

        public OzConf_FromAddressToEngine()
        {
            //Defaults
            ReplaceFromAddress = "";
            // Route creation starts out enabled, but no routes are built until at least one
            // address is entered.
            SetupRouting = true;
        }

        public override string ToString()
        {
            // Shows only the raw address text, e.g. "Replace to: +4411111111; +4422222222".
            return "Replace to: " + ReplaceFromAddress;
        }
    }
}

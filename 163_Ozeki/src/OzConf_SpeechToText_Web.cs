/*
 * Holds the settings of the browser speech-to-text connection: a recognition accuracy threshold in
 * percent, defaulting to 30 and limited to 0–100 by the form, and a switch for tray notifications,
 * defaulting to on.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    public class OzConf_SpeechToText_Web : OzConf_C_Chat
    {
        /// <summary>
        /// The defaults are set in the constructor, so a new configuration starts at 30% accuracy
        /// with notifications enabled.
        /// </summary>
        public OzConf_SpeechToText_Web()
        {
            AccuracyLevel = 30;
            this.EnableNotifications = true;
        }

        /// <summary>
        /// InitParameters 0 and 100 give the form's range for this percent value.
        /// </summary>
        [DataMember]
        [OzA_Form("AccuracyLevel",
            Label = "Accuracy level",
            InitParameters = new object[] { 0, 100 },
            GroupBox = "Accuracy",
            TabPage = "General",
            Description = "Set the accuracy level of the speech recognition. \r\n                Above this level the detected words will be forwarded to the engine.\r\n                Accuracy value is in percent.",
            CSSStyle = "margin-right: 170px;",
            CSSLabel = "text-align: left;")]
        public double AccuracyLevel { get; set; }

        /// <summary>
        /// The checkbox has an empty label, so its visible caption comes from the bold After text.
        /// </summary>
        [DataMember]
        [OzA_Form("EnableNotifications",
            Label = "",
            GroupBox = "Notifications",
            TabPage = "General",
            LabelPosition = OzA.LabelPosition.Above,
            After = "<b>Enable tray notifications</b>",
            Description = "If checked, notifications will show on the desktop tray when a word has been recognized.")]
        public bool EnableNotifications { get; set; }
    }
}

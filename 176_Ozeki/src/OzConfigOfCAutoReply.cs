/*
 * Settings of the script-driven autoreply connection. They extend the simple autoreply settings
 * with a script file path, a delivery report switch and a default script in the text area. The
 * constructor fills in a default file path and the sample script. At connect time, OzC_AutoReply
 * uses the file if it exists and the text otherwise.
 */
using System;
using System.IO;
using Ozeki.Common;
using System.Runtime.Serialization;
using System.IO.Ports;

namespace Ozeki
{
	/// <summary>
	/// This class contains the configuration parameters for <see cref="OzC_AutoReply"/>.
	/// </summary>
    [OzA_NiceTypeName("Autoreply")]
    [DataContract(Name = "OzConfigOfCAutoReply", Namespace = "Ozeki")]
    public class OzConfigOfCAutoReply : OzConf_C_AutoReplyEasy
	{
        /// <summary>
        /// Every line of this sample starts with "#", so parseScriptLine treats none of them as a
        /// header and the sample sends nothing. Removing the single leading "#" from a block's
        /// lines turns on that rule, while lines starting with "##" remain comments.
        /// </summary>
        private const string defaultScript = "## Reply to sender on all incoming messages\r\n" +
           "#n.*\r\n" +
           "#SENDER Thank you for your message.\r\n" +
           "#STOP\r\n\r\n" +
           "## Forward all incoming messages to +3620123223\r\n" +
           "#n.*\r\n" +
           "#+3620123223 MSG\r\n" +
           "#STOP\r\n\r\n" +
           "## If the sender phone number matches, forward to +3620123223\r\n" +
           "#n^+362000001\r\n" +
           "#+3620123223 MSG\r\n" +
           "#STOP\r\n\r\n" +
           "## If the message starts with the word important, forward it \r\n" +
           "## to +3620123223 and +3670322321\r\n" +
           "#m^important.*\r\n" +
           "#+3620123223 SENDER: MSG\r\n" +
           "#+3670322321 MSG\r\n" +
           "#STOP";

        
		/// <summary>
		/// Getter and setter of the path of the file containing the Auto reply script.
		/// </summary>
        [DataMember]
        [OzA_Form("AutoReplyScriptFile",
               Label = "Auto reply script file",
               LabelPosition = OzA.LabelPosition.Above,
               CSSStyle = "width: 330px",
               TabPage = "General",
               GroupBox = "Autoreply",
               Description =
               "Please set the path of your text file containing the Auto reply script or use the textarea below to write your own.")]
        public string AutoReplyScriptFile { get; set; }

        /// <summary>
        /// Getter and setter of the Auto reply script.
        /// </summary>
        [DataMember]
        [OzA_Form("AutoReplyScript",
            Label = "Auto reply script",
            TabPage = "General",
            GroupBox = "Autoreply",
            Type = typeof(OzGPC_TextArea),
            LabelPosition = OzA.LabelPosition.Above,
            CSSStyle = "min-width: 330px; max-width: 400px; min-height: 100px; height: 220px; width: 330px;")]
        public override string AutoReplyScript { get; set; }

        /// <summary>
        /// Indicates whether the delivery report is requested.
        /// </summary>
        [DataMember]
        [OzA_Form("IsDeliveryReportRequested",
            Label = "",
            LabelPosition = OzA.LabelPosition.Above,
            TabPage = "Advanced",
            GroupBox = "Delivery reports",
            GroupBoxHidden = true,
            Description =
            "A delivery report is a message returned to your system confirming, that the recipient has received the message.",
            After = "Request delivery report"
            )]
        public bool IsDeliveryReportRequested { get; set; }

        /// <summary>
        /// The constructor of <see cref="OzConfigOfCAutoReply"/>. It creates a default value for the AutoReplyScript.
        /// </summary>
        public OzConfigOfCAutoReply()
		{
            // If no file exists at this path, LoadScript falls back to the text of
            // AutoReplyScript.
            AutoReplyScriptFile = getDefaultScriptFile();

		    AutoReplyScript = defaultScript;
        }

	    /// <summary>
	    /// The path is built from the root of the data directory's drive, not from the data
	    /// directory itself. On drive C: this gives "C:\myFiles\myScriptFile.txt".
	    /// </summary>
	    private string getDefaultScriptFile()
	    {
	        return Path.Combine(
	            Path.GetPathRoot(ZenbeNex.DataDir),
	            "myFiles", "myScriptFile.txt");
	    }
	}
}

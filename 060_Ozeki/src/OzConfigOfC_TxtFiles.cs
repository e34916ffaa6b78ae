/*
 * Holds the settings of a text-file message connection: the file format, the character encoding
 * and five message directories (inbox, outbox, sent, failed, delivered). Each property is
 * serialized as a data member and shown as a form control on the General tab, in either the
 * Settings or the Message folders group. The constructor sets the defaults and derives all five
 * directories from one root through SetRootDir.
 */
using System;
using System.IO;
using System.Text;

namespace Ozeki
{
    [OzA_NiceTypeName("Text files", ShortName = "File")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [System.Runtime.Serialization.DataContract(Name = "OzConfigOfC_TxtFiles", Namespace = "Ozeki")]
    public class OzConfigOfC_TxtFiles : OzConf_C_PollingWithSender
    {
        const string TABPAGE_GENERAL = "General";
        const string GROUPBOX_SETTINGS = "Settings";
        const string GroupBox_Folders = "Message folders";

        /// <summary>
        /// The combo box type here filters the list of formats, so only formats the export provider
        /// supports can be picked.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("FileFormat", Label = "File format", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_SETTINGS, Order = 50, Type = typeof(OzGPC_ComboBox_TXTFile_Export))]
        public OzTextFile_ExportFormat FileFormat { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Encoding", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_SETTINGS, Type = typeof(OzGPC_ComboBox_Enum<OzCharSetFileEncoding>))]
        public OzCharSetFileEncoding Encoding { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("DirInbox",
            Label = "Inbox",
            LabelPosition = OzA.LabelPosition.Above,
            TabPage = TABPAGE_GENERAL,
            GroupBox = GroupBox_Folders,
            Description = "Messages are saved into directories in your file system. Please specify the directories to use.",
            Type = typeof(OzGPC_TextBox), CSSStyle = "Width:350px",
            Popup = "Save incoming messages into this directory"
        )]
        public string DirInbox { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("DirOutbox", Label = "Outbox", TabPage = TABPAGE_GENERAL, GroupBox = GroupBox_Folders, Type = typeof(OzGPC_TextBox), CSSStyle = "Width:350px", LabelPosition = OzA.LabelPosition.Above, Popup = "Outgoing directory searched for text files containing outgoing messages")]
        public string DirOutbox { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("DirSent", Label = "Sent", TabPage = TABPAGE_GENERAL, GroupBox = GroupBox_Folders, Type = typeof(OzGPC_TextBox), CSSStyle = "Width:350px", LabelPosition = OzA.LabelPosition.Above, Popup = "Successfully sent messages will be saved into this directory")]
        public string DirSent { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("DirNotSent", Label = "Not sent", TabPage = TABPAGE_GENERAL, GroupBox = GroupBox_Folders, Type = typeof(OzGPC_TextBox), CSSStyle = "Width:350px", LabelPosition = OzA.LabelPosition.Above, Popup = "Messages that have failed to be sent will be saved into this directory")]
        public string DirNotSent { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("DirDelivered", Label = "Delivered", TabPage = TABPAGE_GENERAL, GroupBox = GroupBox_Folders, Type = typeof(OzGPC_TextBox), CSSStyle = "Width:350px", LabelPosition = OzA.LabelPosition.Above, Popup = "Delivered messages will be saved into this directory")]
        public string DirDelivered { get; set; }

        public OzConfigOfC_TxtFiles()
        {
            // Defaults apply only to a newly constructed object; a deserialized one gets the
            // stored values.
            FileFormat = OzTextFile_ExportFormat.SingleRowWithDelimiters;
            Encoding = OzCharSetFileEncoding.Default;

            // The root is the path root of ZenbeNex.DataDir followed by "Ozeki" and the result of
            // CyneTraStrings.RandomString(). For example, a data directory on C:\ gives C:\Ozeki\
            // plus that string.
            string dir = Path.Combine(System.IO.Path.GetPathRoot(ZenbeNex.DataDir), "Ozeki", CyneTraStrings.RandomString());
            SetRootDir(dir);
        }

        /// <summary>
        /// Overwrites all five directory paths at once, discarding any that were set individually.
        /// For example, "D:\msgs" gives "D:\msgs\in", "D:\msgs\out", "D:\msgs\sent",
        /// "D:\msgs\failed" and "D:\msgs\delivered". Only the paths are built; no directory is
        /// created here.
        /// </summary>
        public void SetRootDir(string baseDir)
        {
            DirInbox = System.IO.Path.Combine(baseDir, "in");
            DirOutbox = System.IO.Path.Combine(baseDir, "out");
            DirSent = System.IO.Path.Combine(baseDir, "sent");
            // The not-sent folder is named "failed" on disk, not after the property.
            DirNotSent = System.IO.Path.Combine(baseDir, "failed");
            DirDelivered = System.IO.Path.Combine(baseDir, "delivered");
        }
    }
}

/*
 * Serializable base settings for FTP-based connections: file format, encoding, outgoing-directory
 * polling period, server address, port and login. Each DataMember is stored under the DataContract
 * name, and its OzA_Form attribute places it on a form tab and group box, ranked by Order. No
 * defaults are set here, so strings start null and numbers zero unless a subclass constructor
 * fills them, as OzConf_FtpToSMSExtended does.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
   [DataContract(Name = "OzConf_FTPBase", Namespace = "Ozeki")]
   public class OzConf_FTPBase
   : OzConf_C_Polling
   {
      protected const string TABPAGE_GENERAL = "General";
      protected const string GROUPBOX_SETTINGS = "Settings";
      /// <summary>
      /// Holds the same text as TABPAGE_GENERAL, so the FTP server fields share the General tab
      /// with any subclass fields placed there.
      /// </summary>
      protected const string TABPAGE_FTP_CONNECTION = "General";
      protected const string GROUPBOX_FTP_SERVER = "FTP server";
      protected const string GROUPBOX_FTP_PROXY = "FTP proxy";
      protected const string GROUPBOX_AUTHENTICATION = "Authentication";
      protected const string GROUPBOX_INBOX = "Inbox";
      protected const string GROUPBOX_OUTBOX = "Outbox";
      protected const string GROUPBOX_SENT = "Sent";
      protected const string GROUPBOX_FAILED = "Failed";
      protected const string GROUPBOX_DELIVERED = "Delivered";

      /// <summary>
      /// The literal "Settings" equals GROUPBOX_SETTINGS, so period (Order 2), format (4) and
      /// encoding (5) land in one Advanced group box in that sequence.
      /// </summary>
      [DataMember]
      [OzA_Form("FileFormat", Label = "File format", Description = "Please specify the file encoing and the file format to use", TabPage = "Advanced", GroupBox = "Settings", GroupBoxHidden = true, Order = 4, Type = typeof(OzGPC_ComboBox_TXTFile_Export))]
      public OzTextFile_ExportFormat FileFormat { get; set; }

      [DataMember]
      [OzA_Form("Encoding", TabPage = "Advanced", GroupBox = GROUPBOX_SETTINGS, Order = 5,
         Type = typeof(OzGPC_ComboBox_Enum<OzCharSetFileEncoding>))]
      public OzCharSetFileEncoding FTPFileEncoding { get; set; }

      /// <summary>
      /// Measured in seconds, per the form's After text.
      /// </summary>
      [DataMember]
      [OzA_Form("CheckOutgoingDirectoryEvery", Label = "Period", TabPage = "Advanced", Order = 2, GroupBox = "Settings", After = "second(s)", CSSStyle = "width:50px", Description = "Check outgoing directory for messages to be sent:")]
      public int CheckOutgoingDirectoryEvery { get; set; }

      /// <summary>
      /// Server fields take Order 0 to 3; a subclass can append more, such as the protocol at Order
      /// 4.
      /// </summary>
      [DataMember]
      [OzA_Form("ServerAddress", Label = "Server address", TabPage = TABPAGE_FTP_CONNECTION, Order = 0, GroupBox = GROUPBOX_FTP_SERVER, Description = "Please specify the parameters for the FTP connection.")]
      public string ServerAddress { get; set; }

      [DataMember]
      [OzA_Form("Port", Label = "Port", TabPage = TABPAGE_FTP_CONNECTION, Order = 1, GroupBox = GROUPBOX_FTP_SERVER, CSSStyle = "width:60px")]
      public int Port { get; set; }

      [DataMember]
      [OzA_Form("Username", Label = "Username", TabPage = TABPAGE_FTP_CONNECTION, Order = 2, GroupBox = GROUPBOX_FTP_SERVER)]
      public string Username { get; set; }

      [DataMember]
      [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", TabPage = TABPAGE_FTP_CONNECTION, Order = 3, GroupBox = GROUPBOX_FTP_SERVER)]
      public string Password { get; set; }
   }
}

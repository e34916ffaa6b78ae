/*
 * Settings for an FTP-based SMS connection with five folders (in, out, sent, failed, delivered),
 * each having a local path and a remote FTP path, plus a protocol choice and an optional client
 * certificate. The constructor sets defaults for inherited settings and then calls setBaseDir,
 * which derives all ten paths from one local and one remote base directory. Local paths keep the
 * platform separator while remote paths get forward slashes. Because setBaseDir is public, callers
 * can re-root every folder at once after construction.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
   [OzA_NiceTypeName("User FTP to SMS Extended", ShortName = "FTP Extended")]
   [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
   [DataContract(Name = "OzConf_FtpToSMSExtended", Namespace = "Ozeki")]
   public class OzConf_FtpToSMSExtended : OzConf_FTPBase
   {
      #region ***Data members***

      /// <summary>
      /// Folder pairs follow, local path then FTP path, Order 4 to 13, each folder in its own
      /// General-tab group box with the title hidden.
      /// </summary>
      [DataMember]
      [OzA_Form("LocalStoragePathInbox", Label = "Local storage path", Order = 4,
         TabPage = TABPAGE_GENERAL, GroupBox = "Inbox", GroupBoxHidden = true)]
      public string LocalStoragePathInbox { get; set; }

      [DataMember]
      [OzA_Form("FTPStoragePathInbox", Label = "FTP storage path", Order = 5,
         TabPage = TABPAGE_GENERAL, GroupBox = "Inbox", GroupBoxHidden = true)]
      public string FTPStoragePathInbox { get; set; }

      [DataMember]
      [OzA_Form("LocalStoragePathOutbox", Label = "Local storage path", Order = 6,
        TabPage = TABPAGE_GENERAL, GroupBox = "Outbox", GroupBoxHidden = true)]
      public string LocalStoragePathOutbox { get; set; }

      [DataMember]
      [OzA_Form("FTPStoragePathOutbox", Label = "FTP storage path", Order = 7,
         TabPage = TABPAGE_GENERAL, GroupBox = "Outbox", GroupBoxHidden = true)]
      public string FTPStoragePathOutbox { get; set; }

      [DataMember]
      [OzA_Form("LocalStoragePathSent", Label = "Local storage path", Order = 8,
         TabPage = TABPAGE_GENERAL, GroupBox = "Sent", GroupBoxHidden = true)]
      public string LocalStoragePathSent { get; set; }

      [DataMember]
      [OzA_Form("FTPStoragePathSent", Label = "FTP storage path", Order = 9,
         TabPage = TABPAGE_GENERAL, GroupBox = "Sent", GroupBoxHidden = true)]
      public string FTPStoragePathSent { get; set; }

      [DataMember]
      [OzA_Form("LocalStoragePathFailed", Label = "Local storage path", Order = 10,
         TabPage = TABPAGE_GENERAL, GroupBox = "Failed", GroupBoxHidden = true)]
      public string LocalStoragePathFailed { get; set; }

      [DataMember]
      [OzA_Form("FTPStoragePathFailed", Label = "FTP storage path", Order = 11,
         TabPage = TABPAGE_GENERAL, GroupBox = "Failed", GroupBoxHidden = true)]
      public string FTPStoragePathFailed { get; set; }

      [DataMember]
      [OzA_Form("LocalStoragePathDelivered", Label = "Local storage path", Order = 12,
         TabPage = TABPAGE_GENERAL, GroupBox = "Delivered", GroupBoxHidden = true)]
      public string LocalStoragePathDelivered { get; set; }

      [DataMember]
      [OzA_Form("FTPStoragePathDelivered", Label = "FTP storage path", Order = 13,
         TabPage = TABPAGE_GENERAL, GroupBox = "Delivered", GroupBoxHidden = true)]
      public string FTPStoragePathDelivered { get; set; }

      /// <summary>
      /// Defaults to plain FTP in the constructor; shown after Password in the FTP server group.
      /// </summary>
      [DataMember]
      [OzA_Form("FTPProtocol", Label = "Protocol", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_FTP_SERVER, Order = 4, 
                Type = typeof(OzGPC_ComboBox_Enum<OzFTPExtendedFileProtocol>))]
      public OzFTPExtendedFileProtocol FTPExtendedFileProtocol { get; set; }

      [DataMember]
      [OzA_Form("UseCertificate", Label = "Use client certificate", TabPage = "Advanced", Order = 5, GroupBox = "SSL",
         Type = typeof(OzGPC_CheckBox), GroupBoxHidden = true,
         Description = "You may upload a client SSL certificate (Only FTPS file protocol mode). The server can use this certificate, to make sure it is you.")]
      public bool UseCertificate { get; set; }
      
      /// <summary>
      /// Holds the uploaded certificate as an OzAttachmentList from the upload control, not as a
      /// path string.
      /// </summary>
      [DataMember]
      [OzA_Form("CertificateFilePath", Label = "Certificate file path", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_AttachmentUpload),
        TabPage = "Advanced", Order = 6, GroupBox = "SSL")]
      public OzAttachmentList CertificateFilePath { get; set; }

      /// <summary>
      /// Certificate password, entered through the simple password box.
      /// </summary>
      [DataMember]
      [OzA_Form("PasswordCertificate", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Certificate password",
         TabPage = "Advanced", Order = 7, GroupBox = "SSL")]
      public string PasswordCertificate { get; set; }


      #endregion

      #region ***Constructors***
      /// <summary>
      /// Sets defaults for inherited settings first, then builds a base directory and derives every
      /// folder path from it.
      /// </summary>
      public OzConf_FtpToSMSExtended()
      {
         FileFormat = OzTextFile_ExportFormat.NewLineSeparated;
         CheckOutgoingDirectoryEvery = 30;
         Port = 21;
         FTPFileEncoding = OzCharSetFileEncoding.Default;
         FTPExtendedFileProtocol = OzFTPExtendedFileProtocol.FTP;
         // Example: a DataDir of D:\Data gives drive D:\, tmpBaseDir Ozeki\<s> where <s> is the
         // RandomString result, and local base D:\Ozeki\<s>.
         string drive = Path.GetPathRoot(ZenbeNex.DataDir);
         string tmpBaseDir = System.IO.Path.Combine("Ozeki", CyneTraStrings.RandomString());
         string localBaseDir = System.IO.Path.Combine(drive, tmpBaseDir);
         // The remote base reuses the same rootless relative segment, so server paths carry no
         // drive letter.
         string remoteBaseDir = tmpBaseDir;
         setBaseDir(localBaseDir, remoteBaseDir);
      }
      #endregion

      #region ***Methods***
      /// <summary>
      /// Overwrites all ten folder paths from the two bases, so any path edited individually is
      /// replaced; a null base makes Path.Combine throw.
      /// </summary>
      public void setBaseDir(string localBaseDir, string remoteBaseDir)
      {
         LocalStoragePathInbox = System.IO.Path.Combine(localBaseDir, "in");
         LocalStoragePathOutbox = System.IO.Path.Combine(localBaseDir, "out");
         LocalStoragePathSent = System.IO.Path.Combine(localBaseDir, "sent");
         LocalStoragePathFailed = System.IO.Path.Combine(localBaseDir, "failed");
         LocalStoragePathDelivered = System.IO.Path.Combine(localBaseDir, "delivered");
         // Path.Combine joins with the platform separator; the Replace turns, for example,
         // Ozeki\<s>\in into Ozeki/<s>/in, since FTP paths use forward slashes.
         FTPStoragePathInbox = System.IO.Path.Combine(remoteBaseDir, "in").Replace("\\", "/");
         FTPStoragePathOutbox = System.IO.Path.Combine(remoteBaseDir, "out").Replace("\\", "/");
         FTPStoragePathSent = System.IO.Path.Combine(remoteBaseDir, "sent").Replace("\\", "/");
         FTPStoragePathFailed = System.IO.Path.Combine(remoteBaseDir, "failed").Replace("\\", "/");
         FTPStoragePathDelivered = System.IO.Path.Combine(remoteBaseDir, "delivered").Replace("\\", "/");
      }
      #endregion
   }
}

/*
 * Defines the settings for storing files exchanged through the chat server: where uploads go, how
 * long unclaimed files are kept, size limits in gigabytes and the upload login. The retention span
 * is stored as Interval in milliseconds. The settings form reaches it through the TimeSpan
 * property, which is not itself serialized. The constructor supplies defaults, and deserialization
 * replaces zero size limits with 1.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("File exchange config")]
	[OzA_FormHeader(DescriptionLabel = "If you setup a chat server you may provide a directory for storing files sent through the server.")]
	[OzA_Icon("OzFeatureP2PFileExchangeConfig_icon.svg")]
	[DataContract(Name = "OzConf_FeatureP2PFileExchange", Namespace = "Ozeki")]
	public class OzConf_FeatureP2PFileExchange : OzConf
	{
		public const string TypeIcon_Big = "OzFeatureP2PFileExchangeConfig_icon.svg";
		
		[DataMember]
		[OzA_Form("UploadDir", Label = "Upload directory", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea), GroupBox = "Directory", TabPage = "General",
			Description = "When files are exchanged between peers, after the files are encrypted with the recipient's public key, they are uploaded to the server. " +
				"Specify the location to store the files.", 
			Popup = "Make sure, there is sufficient storage capacity if you operate a large chat network from this server")]
		public string UploadDirectory { get; set; }

		/// <summary>
		/// Retention span in milliseconds; only this value is persisted, and TimeSpan reads and
		/// writes it. One week is 604,800,000.
		/// </summary>
		[DataMember]
		public double Interval { get; set; }

		/// <summary>
		/// Form-facing view of Interval; the cleanup combo offers fixed spans from one hour to one
		/// year.
		/// </summary>
		[OzA_Form("Timespan", Label = "Delete files after", Type = typeof(OzGPC_CleanupIntervalCombo), TabPage = "General", GroupBox = "Directory",
			Description = "Unclaimed files will be removed from the file exchange server after a certain period.", 
			Popup = "If a file is not downloaded by the recipient, it is treated as unclaimed, and is removed from the server to preserve disk space.")]
		public TimeSpan TimeSpan
		{
			get
			{
				return TimeSpan.FromMilliseconds(Interval);
			}

			set
			{
				Interval = value.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Per-file limit in gigabytes, compared against the request's content length divided by
		/// 1024^3.
		/// </summary>
		[DataMember]
		[OzA_Form("MaxUploadFileSize", InitParameters = new object[] { 0, int.MaxValue }, GroupBox = "Maximum size", TabPage = "Limits", 
			Label = "Upload file limit", After = "(GB)",
			Description = "To keep the system healthy it is a good idea to limit the maximum allowed file size for file exchange.", 
			Popup = "Maximum allowed file size for file exchange. If a larger file is sent, it will be rejected by the P2P network.")]
		public double MaxUploadedFileSize { get; set; }

		/// <summary>
		/// Directory limit in gigabytes; once it is exceeded, uploads delete the oldest stored
		/// files first.
		/// </summary>
		[DataMember]
		[OzA_Form("MaxDirSize", InitParameters = new object[] { 0, int.MaxValue }, GroupBox = "Maximum size", TabPage = "Limits", 
			Label = "Max directory size", After = "(GB)",
			Description = "Maximum usable storage size of the file upload server.", 
			Popup = "If the storage limit is reached, the oldest unclaimed file will be removed to keep the size of the dirctory bellow the limit")]
		public double MaxDirSize { get; set; }

		[DataMember]
		[OzA_Form("UploadUsername", Label="Username", Type = typeof(OzGPC_TextBox), GroupBox = "Directory", TabPage = "General",
			Description = "Please create a username and password to be used for upload.")]
		public string UploadUsername { get; set; }

		[DataMember]
		[OzA_Form("UploadPassword", Label = "Password", Type = typeof(OzGPC_PasswordBox), GroupBox = "Directory", TabPage = "General")]
		public string UploadPassword { get; set; }

		/// <summary>
		/// Defaults are a 100 GB directory, 1 GB per file, one week retention and a P2P subfolder
		/// of the data directory. The password comes through the kernel config key, with a newly
		/// generated random 12-character string passed as the second argument.
		/// </summary>
		public OzConf_FeatureP2PFileExchange() : base("File exchange")
		{
			MaxDirSize = 100;
			MaxUploadedFileSize = 1;
			UploadUsername = "upload";
			UploadPassword = OzConfigManager.Instance.LoadStringFromKernelConfig("P2P.UploadServer.Password", CyneTraStrings.RandomString(12));
			TimeSpan = TimeSpan.FromDays(7);
			UploadDirectory = Path.Combine(ZenbeNex.DataDir, "P2P", "P2P_ConversationUploads");
		}

		protected override void OnDeserialized()
		{
			base.OnDeserialized();

			// With 0, every upload of 256 bytes or more would exceed the file limit and any stored
			// data would exceed the directory limit, so both fall back to 1 GB.
			if (MaxUploadedFileSize == 0)
				MaxUploadedFileSize = 1;

			if (MaxDirSize == 0)
				MaxDirSize = 1;
		}
	}
}

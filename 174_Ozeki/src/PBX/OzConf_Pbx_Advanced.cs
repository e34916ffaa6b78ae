/*
 * Holds the advanced phone-system settings that are stored through data-contract serialization: a
 * music-on-hold switch, the uploaded hold audio, and a telephone-detection switch. The form
 * attributes place all three on the "Advanced" tab, each group with a hidden group-box frame. The
 * Order values 170 to 190 set where the fields appear. No defaults are assigned here, so a new
 * instance keeps false flags and whatever the base leaves in MusicFilePath.
 */
using Ozeki.Media;
using System;
using System.Runtime.Serialization;
namespace Ozeki.PBX
{
	[DataContract(Name = "OzConf_Pbx_Advanced", Namespace = "Ozeki.PBX")]
	[Serializable]
	[OzA_NiceTypeName("Advanced settings")]
	[OzA_Icon("OzSystemConfig_icon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Configure the Advanced settings of your phone system.")]
	public class OzConf_Pbx_Advanced : OzConf
	{
		public const string ConfigName = "Advanced settings";

		private const string GroupboxMusicOnHold = "Music on hold";

		private const string GroupboxTelephoneDetection = "Telephone detection";

		private const string TabPageAdvanced = "Advanced";

		// Music on hold
		[DataMember]
		[OzA_Form("EnableMusicOnHold",
			TabPage = TabPageAdvanced,
			GroupBox = GroupboxMusicOnHold,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			Description = "You can upload an audio file to be played when calls are put on hold. Please click 'Browse' to select the file.",
			After = "<b>Enable music on hold</b>",
			Order = 170)]
		public bool EnableMusicOnHold { get; set; }

		[DataMember]
		[OzA_Form("MusicFilePath",
			Type = typeof(OzGPC_AttachmentUpload),
			InitParameters = new object[] { "audio/*", false,  OzGPC_AttachmentUpload.OzAttachmentStyle.Normal, },
			TabPage = TabPageAdvanced,
			GroupBox = GroupboxMusicOnHold,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "Music file",
			CSSStyle = "width: 100%;",
			Order = 180)]
		public OzAttachmentList MusicFilePath { get; set; }

		// Telephone detection
		[DataMember]
		[OzA_Form("EnableTelephoneDetection",
			TabPage = TabPageAdvanced, // Advanced
			GroupBox = GroupboxTelephoneDetection,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			Description = "If you enable telephone detecting, the system will periodically check for VoIP phones on your local network. These phones can be found in the 'Phones' menu under 'Connections'.",
			After = "<b>Enable telephone detection</b>",
			Order = 190)]
		public bool EnableTelephoneDetection { get; set; }
	}
}

/*
 * Adds playback settings to the VoIP call configuration, all on the Playback tab. PlaybackSource
 * chooses which of the other two OzC_VoIPCall_DesktopImp uses. TextToSpeech is spoken into the
 * call, and AudioFilePath is checked with File.Exists before MP3 streaming. When unset,
 * PlaybackSource is None, its first enum value, which makes the call hang up without playback.
 */
using Ozeki.UI;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("SIP account")]
	[OzA_Icon("RunJobs_top_menu.svg")]
	[OzA_Description("Provides the details for a SIP account to be used by a VoIP softphone")]
	[DataContract(Name = "OzConf_VoIPCall_DesktopImp", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionTitle = "VoIP call", DescriptionLabel = "Setup the SIP account to use and the default phone number to dial")]
	internal class OzConf_VoIPCall_DesktopImp
		: OzConf_VoIPCall
	{
		const string TAB_PLAYBACK = "Playback";

		[DataMember]
		[OzA_Form("PlaybackSource", Label = "Playback source", TabPage = TAB_PLAYBACK, GroupBox = "Playback source", Description = "Specify which playback source will be used when the call is answered.")]
		public OzPlaybackSource PlaybackSource { get; set; }

		[DataMember]
		[OzA_Form("TextToSpeech", Label = "Text to speech", LabelPosition = OzA.LabelPosition.None, TabPage = TAB_PLAYBACK, GroupBox = "Text to speech", GroupBoxHidden = true, Type = typeof(OzGPC_TextArea), Description = "The text will be converted to speech and played into the call.")]
		public string TextToSpeech { get; set; }

		/// <summary>
		/// Uploads are limited to .mp3 because playback goes through MP3StreamPlayback.
		/// </summary>
		[DataMember]
		[OzA_Form("AudioFilePath", Label = "Audio stream", LabelPosition = OzA.LabelPosition.None, TabPage = TAB_PLAYBACK, GroupBox = "Audio stream", GroupBoxHidden = true, Type = typeof(OzGPC_AudioFileUpload), InitParameters = new object[] { ".mp3" }, Description = "The audio will be streamed into the call. Only the MP3 audio format is supported.")]
		public string AudioFilePath { get; set; }
	}
}

/*
 * Holds the VoIP call settings: video and relay switches, SRTP mode, the allowed audio and video
 * codecs, and the text-to-speech voice. The checkbox controls for the codec lists draw their
 * choices from the same SelectableCodecManager that supplies the defaults. Defaults are applied
 * only when a fresh configuration is created, not when one is loaded.
 * OzPbxCallManager.SetSessionMode reads EnableRelayedCalls from this class to choose between
 * relayed and direct sessions.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ozeki.PBX
{
	[DataContract(Name = "OzConf_Pbx_CallSettings", Namespace = "Ozeki.PBX")]
	[Serializable]
	[OzA_NiceTypeName("Call settings")]
	[OzA_Icon("PBX_TypeIcon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Configure the Call settings of your phone system.")]
	public class OzConf_Pbx_CallSettings : OzConf
	{
		public const string ConfigName = "Call settings";

		private const string GroupboxCodecs = "Codecs";

		private const string GroupboxCallOptions = "Call options";

		private const string GroupboxTextToSpeech = "Text-to-speech";

		private const string TabpageCallSettings = "VoIP";

		[DataMember]
		[OzA_Form("EnableVideoCalls",
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxCallOptions,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			Description = "These features can be useful especially for creating third party call control or manipulating the calls in any other way (for instance, interrupting the phone conversation).",
			After = "<b>Enable video calls</b>",
			Popup = "Enable the following option if you wish to allow your PBX to forward 2D and 3D video calls.",
			Order = 120)]
		public bool EnableVideoCalls { get; set; }

		[DataMember]
		[OzA_Form("EnableRelayedCalls",
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxCallOptions,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			After = "<b>Enable relayed calls</b>",
			Popup = "Enabled relayed calls means Ozeki PBX can relay the media stream between VoIP devices.",
			Order = 130)]
		public bool EnableRelayedCalls { get; set; }

		/// <summary>
		/// initDefault never sets this, so a newly created configuration keeps the enum's default
		/// value until the form changes it.
		/// </summary>
		[DataMember]
		[OzA_Form("SrtpMode",
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxCallOptions,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "SRTP mode",
			Description = "Determines how SRTP encryption is applied to relayed media streams.",
			Popup = "Select how the PBX should handle SRTP (Secure RTP) for relayed media streams.<br>" +
			        "<b>None</b>: No SRTP is used; media is transmitted unencrypted.<br>" +
			        "<b>Prefer</b>: SRTP is used when supported by the endpoints, but not required.<br>" +
			        "<b>Force</b>: SRTP is mandatory; the PBX will require encrypted media for all relay sessions.",
			Order = 135)]
		public Ozeki.Common.SRTPMode SrtpMode { get; set; }

		/// <summary>
		/// The audio checkbox control lists only Audio codecs from SelectableCodecManager, so
		/// stored entries must match those codecs for their boxes to show as ticked.
		/// </summary>
		[DataMember]
		[OzA_Form("AudioCodecs",
			Type = typeof(OzGPC_GeneratedCheckBox_PbxAudioCodec),
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxCodecs,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "Audio codecs",
			Description = "Allow the following codecs to be used in voice and 2D and 3D video calls.",
			Order = 140)]
		public OzPbxCodecInfoList AudioCodecs { get; set; }

		[DataMember]
		[OzA_Form("VideoCodecs",
			Type = typeof(OzGPC_GeneratedCheckBox_PbxVideoCodec),
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxCodecs,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "Video codecs",
			Order = 150)]
		public OzPbxCodecInfoList VideoCodecs { get; set; }

		[DataMember]
		[OzA_Form("TTSLanguage",
			Type = typeof(OzGPC_ComboVoiceSelector2),
			TabPage = TabpageCallSettings,
			GroupBox = GroupboxTextToSpeech,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "Language",
			Description = "This option globally specifies the language of all text-to-speech based functionalities in Ozeki Phone System.",
			CSSStyle = "width: 100%;",
			Order = 160)]
		public VoiceInfo TTSLanguage { get; set; }

		/// <summary>
		/// The base initialisation runs first, and defaults are applied only for Created. A
		/// deserialized (Loaded) configuration keeps its stored values, including codec lists that
		/// may now differ from the currently available codecs.
		/// </summary>
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			base.InitLoadedOrCreated(createAction);
			if (createAction == OzCreateAction.Created)
			{
				initDefault();
			}
		}

		private void initDefault()
		{
			// When passed to OzPbxCallManager.SetSessionMode, false selects SessionMode.Direct.
			// This differs from the call manager's own Init default of Relayed.
			EnableRelayedCalls = false;
			EnableVideoCalls = true;
			initDefaultCodecs();
		}

		/// <summary>
		/// Splits every selectable codec by media type, so a new configuration starts with all
		/// codecs allowed. For example, three audio codecs, two video codecs and one of another
		/// type give AudioCodecs three entries and VideoCodecs two; the sixth is dropped.
		/// </summary>
		private void initDefaultCodecs()
		{
			var codecs = SelectableCodecManager.CreateInstance().GetCodecs();
			var audioCodecs = new List<CodecInfo>();
			var videoCodecs = new List<CodecInfo>();
			foreach (var codec in codecs)
			{
				if (codec.MediaType == CodecMediaType.Audio)
				{
					audioCodecs.Add(codec);
				}
				else if (codec.MediaType == CodecMediaType.Video)
				{
					videoCodecs.Add(codec);
				}
			}
			AudioCodecs = new OzPbxCodecInfoList(audioCodecs);
			VideoCodecs = new OzPbxCodecInfoList(videoCodecs);
		}
	}
}

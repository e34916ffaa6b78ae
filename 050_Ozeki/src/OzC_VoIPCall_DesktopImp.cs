/*
 * Plays either text-to-speech or an MP3 file into a VoIP call through the device hooks of the
 * OzC_VoIPCall base. SetupDevices creates the audio sender and media connector, StartDevices picks
 * the source from PlaybackSource, and StopDevices detaches and disposes whichever source is
 * active. Each source hangs up the call when it finishes. A missing text, a missing file or
 * PlaybackSource None hangs up at once. Playback begins on a background task after a two-second
 * wait.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki
{
	[OzA_NiceTypeName("VoIP call")]
	[OzA_Icon("OzTelephoneVoIP_Provider.png")]
	[OzA_Description("Initiate a VoIP call using a softphone.")]
	[DataContract(Name = "OzC_VoIPCall_DesktopImp", Namespace = "Ozeki")]
	public class OzC_VoIPCall_DesktopImp
		: OzC_VoIPCall
	{
		PhoneCallAudioSender _phoneCallAudioSender;

		MediaConnector _mediaConnector;

		TextToSpeech _textToSpeech;

		MP3StreamPlayback _mp3Player;

		OzConf_VoIPCall_DesktopImp ConfigOfVoIPCall
		{
			get
			{
				return (OzConf_VoIPCall_DesktopImp)Config;
			}
		}

		protected override void CreateDefaultConfig()
		{
			Config = CreateConfigForVoIPCall<OzConf_VoIPCall_DesktopImp>();
		}

		protected override bool SetupDevices()
		{
			_phoneCallAudioSender = new PhoneCallAudioSender();
            _mediaConnector = new MediaConnector();
			return true;
		}

		/// <summary>
		/// Only clears references; detaching and disposing the sources happens in StopDevices.
		/// </summary>
		protected override void DestroyDevices()
		{
			_phoneCallAudioSender = null;
			_mediaConnector = null;
		}

        protected override void StartDevices()
        {
			if(ConfigOfVoIPCall.PlaybackSource == OzPlaybackSource.TextToSpeech)
			{
				startDeviceTextToSpeech();
				return;
			}

			if(ConfigOfVoIPCall.PlaybackSource == OzPlaybackSource.AudioStream)
			{
				startDeviceAudioStream();
				return;
			}

			// Reached for None or any other value, which ends the call without playback.
			if (Call != null)
			{
				Call.HangUp();
			}
		}

		void startDeviceTextToSpeech()
		{
			if (String.IsNullOrEmpty(ConfigOfVoIPCall.TextToSpeech))
			{
				OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Cannot read text into call. " +
					"No text to speech specified. Please use the settings tab to specify a text to speech in the VoIP call form.");

				if (Call != null)
				{
					Call.HangUp();
				}
				return;
			}

			_textToSpeech = new TextToSpeech();
			_textToSpeech.OnSpeakCompleted += textToSpeech_OnSpeakCompleted;
			_phoneCallAudioSender.AttachToCall(Call);
			_mediaConnector.Connect(_textToSpeech, _phoneCallAudioSender);

			// Speech starts 2000 ms later on a pool thread; the null check covers the source being
			// stopped and cleared during the wait.
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(2000);
				OzLogger.Log(LogSource, LogLevel.Normal, "VoIP call: Reading text into the call...");
				if (_textToSpeech != null)
				{
					_textToSpeech.AddAndStartText(ConfigOfVoIPCall.TextToSpeech);
				}
			});
		}

		/// <summary>
		/// Returns early when no speech source is active, so StopDevices can call both stop methods
		/// whatever the source. The handler is removed before Stop, so any completion raised by
		/// stopping does not trigger a hang-up.
		/// </summary>
		void stopDeviceTextToSpeech()
		{
			if (_textToSpeech == null)
				return;

            _mediaConnector.Disconnect(_textToSpeech, _phoneCallAudioSender);
            _phoneCallAudioSender.Detach();
			_textToSpeech.OnSpeakCompleted -= textToSpeech_OnSpeakCompleted;
			_textToSpeech.Stop();
			_textToSpeech.Dispose();
			_textToSpeech = null;
		}

		/// <summary>
		/// Finishing the text ends the call.
		/// </summary>
		void textToSpeech_OnSpeakCompleted(object sender, EventArgs e)
		{
			if (Call != null)
			{
				Call.HangUp();
			}
		}

		void startDeviceAudioStream()
		{
			// File.Exists is false for a null or empty path, so an unset path also takes this
			// branch.
			if (false == File.Exists(ConfigOfVoIPCall.AudioFilePath))
			{
				OzLogger.Log(LogSource, LogLevel.Error, "VoIP call: Cannot stream audio into call. " +
					"Audio file is not configured. Please use the settings tab to specify an audio file in the VoIP call form.");

				if (Call != null)
				{
					Call.HangUp();
				}
				return;
			}

			_mp3Player = new MP3StreamPlayback(ConfigOfVoIPCall.AudioFilePath);
			_mp3Player.Stopped += mp3Player_Stopped;
			_phoneCallAudioSender.AttachToCall(Call);
			_mediaConnector.Connect(_mp3Player, _phoneCallAudioSender);

			// Same two-second delayed start as text-to-speech; the null check covers a stop during
			// the wait.
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(2000);
				OzLogger.Log(LogSource, LogLevel.Normal, "VoIP call: Streaming audio into the call...");
				if (_mp3Player != null)
				{
					_mp3Player.Start();
				}
			});
		}

		void mp3Player_Stopped(object sender, EventArgs e)
		{
			if (Call != null)
			{
				Call.HangUp();
			}
		}
		/// <summary>
		/// Mirrors stopDeviceTextToSpeech: disconnect, detach, unsubscribe, then stop and dispose.
		/// </summary>
		void stopDeviceAudioStream()
		{
			if (_mp3Player == null)
				return;

			_mediaConnector.Disconnect(_mp3Player, _phoneCallAudioSender);
			_phoneCallAudioSender.Detach();
			_mp3Player.Stopped -= mp3Player_Stopped;
			_mp3Player.Stop();
			_mp3Player.Dispose();
			_mp3Player = null;
		}

		protected override void StopDevices()
		{
			stopDeviceTextToSpeech();
			stopDeviceAudioStream();
		}
	}
}

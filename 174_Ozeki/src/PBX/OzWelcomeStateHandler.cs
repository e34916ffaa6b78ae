/*
 * Welcome step of the echo test. It speaks the configured greeting to the caller with
 * text-to-speech, and when speech stops it beeps and moves to recording. Any failure while setting
 * up speech moves the call to hangup.
 */
using Ozeki.VoIP;
using Ozeki.Media;
using System;
using Conf = Ozeki.PBX.OzConf_C_PbxExtension_EchoTest;

namespace Ozeki.PBX
{
	internal class OzWelcomeStateHandler : OzAbstractRecordAndPlayState
	{
		private TextToSpeech textToSpeech;

		private IOzRecordAndPlayCallHandler h;

		internal override OzRecordAndPlayStates State => OzRecordAndPlayStates.WelcomeMessage;

		public OzWelcomeStateHandler(IPBXCall call, IOzRecordAndPlayCallHandler handler)
			: base(call, handler)
		{
			// h keeps the handler so that Start can read the echo-test configuration.
			h = handler;
		}

		internal override void Start()
		{
			try
			{
				Conf conf = (h.C.Config as OzConf_C_PbxExtension_EchoTest);
				textToSpeech = SpeechFactory.CreateTextToSpeech();
				textToSpeech.AddText(conf.GreetingMessage);
				textToSpeech.Stopped += textToSpeech_Stopped;
				ConnectMediaSender(textToSpeech);
				textToSpeech.Start();
			}
			catch (Exception)
			{
				OnCompleted(OzRecordAndPlayStates.Hangup);
			}
		}

		internal override void OnPaused()
		{
			if (textToSpeech != null)
			{
				textToSpeech.Pause();
			}
		}

		internal override void OnResumed()
		{
			if (textToSpeech != null)
			{
				textToSpeech.Start();
			}
		}

		internal override void Close()
		{
			if (textToSpeech != null)
			{
				DisconnectMediaSender(textToSpeech);
				textToSpeech.Stopped -= textToSpeech_Stopped;
				textToSpeech.Dispose();
				textToSpeech = null;
			}
			base.Close();
		}

		private void textToSpeech_Stopped(object sender, EventArgs e)
		{
			// The beep goes out through the call's tone player before the state change, which
			// tells the caller that recording begins.
			SendBeep();
			OnCompleted(OzRecordAndPlayStates.Record);
		}
	}
}

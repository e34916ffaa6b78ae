/*
 * Playback step of the record-and-play flow. It plays the recorded temp file to the caller and
 * moves to the bye message when playback stops; if the player fails to open or start, it moves
 * straight to hangup.
 */
using Ozeki.Media;
using Ozeki.VoIP;
using System;

namespace Ozeki.PBX
{
	internal class OzPlaybackStateHandler : OzAbstractRecordAndPlayState
	{
		private string recordFileName;

		private WaveStreamPlayback wavPlayer;

		internal override OzRecordAndPlayStates State => OzRecordAndPlayStates.Playback;

		public OzPlaybackStateHandler(IPBXCall call, IOzRecordAndPlayCallHandler handler, string tempRecordFileName)
			: base(call, handler)
		{
			recordFileName = tempRecordFileName;
		}

		internal override void Start()
		{
			try
			{
				wavPlayer = new WaveStreamPlayback(recordFileName);
				wavPlayer.Stopped += WavPlayer_Stopped;
				ConnectMediaSender(wavPlayer);
				wavPlayer.Start();
			}
			catch (Exception)
			{
				OnCompleted(OzRecordAndPlayStates.Hangup);
			}
		}

		internal override void OnPaused()
		{
			if (wavPlayer != null)
			{
				wavPlayer.Pause();
			}
		}

		internal override void OnResumed()
		{
			if (wavPlayer != null)
			{
				wavPlayer.Start();
			}
		}

		internal override void Close()
		{
			if (wavPlayer != null)
			{
				DisconnectMediaSender(wavPlayer);
				// Detaching the handler first means this closed state can no longer advance the
				// call to ByeMessage.
				wavPlayer.Stopped -= WavPlayer_Stopped;
				wavPlayer.Dispose();
				wavPlayer = null;
			}
			base.Close();
		}

		private void WavPlayer_Stopped(object sender, EventArgs e)
		{
			OnCompleted(OzRecordAndPlayStates.ByeMessage);
		}
	}
}

/*
 * Recording step of the echo test. It writes the caller's audio to the temp file, and after the
 * configured duration it beeps and moves to playback. Pausing stops both capture and the timer,
 * and Close stops, disposes and clears both.
 */
using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.Timers;
using Conf = Ozeki.PBX.OzConf_C_PbxExtension_EchoTest;

namespace Ozeki.PBX
{
	internal class OzRecordStateHandler : OzAbstractRecordAndPlayState
	{
		private string tempFileName;

		private string currentDate;

		private System.Timers.Timer timer;

		private WaveStreamRecorder wavRecorder;

		internal override OzRecordAndPlayStates State => OzRecordAndPlayStates.Record;

		public OzRecordStateHandler(IPBXCall call, IOzRecordAndPlayCallHandler handler, string tempFileName)
			: base(call, handler)
		{
			this.tempFileName = tempFileName;
			Conf conf = handler.C.Config as OzConf_C_PbxExtension_EchoTest;
			// Example: a DurationInSecs of 5 gives a 5000 ms interval; the timer only starts in
			// Start.
			timer = new System.Timers.Timer(conf.DurationInSecs * 1000);
			timer.Elapsed += Timer_Elapsed;
		}

		internal override void Start()
		{
			try
			{
				wavRecorder = new WaveStreamRecorder(tempFileName);
				ConnectMediaReceiver(wavRecorder);
				timer.Start();
				wavRecorder.Start();
			}
			catch (Exception)
			{
				OnCompleted(OzRecordAndPlayStates.Hangup);
			}
		}

		internal override void OnPaused()
		{
			if (wavRecorder != null)
			{
				DisconnectMediaReceiver(wavRecorder);
			}
			if (timer != null)
			{
				// Re-enabling a System.Timers.Timer starts its interval anew, so after a pause the
				// full duration runs again.
				timer.Enabled = false;
			}
		}

		internal override void OnResumed()
		{
			if (wavRecorder != null)
			{
				ConnectMediaReceiver(wavRecorder);
			}
			if (timer != null)
			{
				timer.Enabled = true;
			}
		}

		internal override void Close()
		{
			if (wavRecorder != null)
			{
				DisconnectMediaReceiver(wavRecorder);
				wavRecorder.Stop();
				wavRecorder.Dispose();
				wavRecorder = null;
			}
			if (timer != null)
			{
				timer.Stop();
				timer.Elapsed -= Timer_Elapsed;
				timer.Dispose();
				timer = null;
			}
			base.Close();
		}

		/// <summary>
		/// Elapsed is raised on a thread-pool thread, not on the call's thread.
		/// </summary>
		private void Timer_Elapsed(object sender, EventArgs e)
		{
			SendBeep();
			OnCompleted(OzRecordAndPlayStates.Playback);
		}
	}
}

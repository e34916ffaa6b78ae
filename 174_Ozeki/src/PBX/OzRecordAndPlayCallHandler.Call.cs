/*
 * Runs one echo-test call through a sequence of states: init, welcome message, recording,
 * playback, bye message and hangup. NextState closes the current state handler and, under a lock,
 * creates and starts the one requested. Media objects are created once per call, and the Connect
 * and Disconnect methods route audio between them and the call. When the call ends, CleanUp
 * detaches from the call, disposes media, deletes the temp recording file and raises Completed.
 */
using Ozeki.VoIP;
using System;
using System.Timers;
using Ozeki;
using Ozeki.Media;

namespace Ozeki.PBX
{
	internal class OzRecordAndPlayCallHandler : IEchoCallHandler, IOzRecordAndPlayCallHandler
	{
		public OzC C { get; private set; }

		private IPBXCall call;
		private OzAbstractRecordAndPlayState currentState;
		private PhoneCallAudioSender audioSender;
		private PhoneCallAudioReceiver audioReceiver;
		private MediaConnector mediaConnector;
		private OzTonePlayer tonePlayer;

		private object sync;
		private string tempRecordFileName = null;

		private bool hangUpByService;

		public event EventHandler Completed;

		public OzRecordAndPlayCallHandler(IPBXCall call, string callID, OzC_PbxExtension_EchoTest c)
		{
			C = c;

			hangUpByService = false;
			sync = new object();
			OzLogger.Log(C.LogSource, LogLevel.Debug, "Call ID: " + callID);

			// Path.GetTempFileName creates an empty file and returns its path; the record and
			// playback states share this one file.
			tempRecordFileName = System.IO.Path.GetTempFileName();

			this.call = call;
			// Subscribing before the first state starts means an end of call during setup still
			// reaches CleanUp.
			this.call.CallStateChanged += CallStateChanged;
			InitMedia();
			NextState(OzRecordAndPlayStates.Init);
		}

		public void NextState(OzRecordAndPlayStates nextState)
		{
			lock (sync)
			{
				// The old state is closed first even when the call has already ended, so its media
				// and timers are released before returning.
				if (currentState != null)
				{
					currentState.Close();
					currentState = null;
				}
				if (CallStateEx.IsCallEnded(call.CallState))
				{
					return;
				}
				OzLogger.Log(C.LogSource, LogLevel.Debug, "Call state changing to: " + nextState.ToString());
				switch (nextState)
				{
					case OzRecordAndPlayStates.Init:
						currentState = new OzInitStateHandler(call, this);
						break;
					case OzRecordAndPlayStates.WelcomeMessage:
						currentState = new OzWelcomeStateHandler(call, this);
						break;
					case OzRecordAndPlayStates.Record:
						currentState = new OzRecordStateHandler(call, this, tempRecordFileName);
						break;
					case OzRecordAndPlayStates.Playback:
						currentState = new OzPlaybackStateHandler(call, this, tempRecordFileName);
						break;
					case OzRecordAndPlayStates.ByeMessage:
						currentState = new OzByeStateHandler(call, this);
						break;
					case OzRecordAndPlayStates.Hangup:
						// The flag lets CallStateChanged log the resulting end of call as a local
						// hangup; no new state is started.
						hangUpByService = true;
						call.HangUp();
						return;
				} 
				if (currentState != null)
				{
					currentState.Start();
				}
			} 
		}

		public void ConnectSender(IAudioSender sender)
		{
			mediaConnector.Connect(sender, audioSender);
		}

		public void DisconnectSender(IAudioSender sender)
		{
			mediaConnector.Disconnect(sender, audioSender);
		}

		public void ConnectReceiver(IAudioReceiver receiver)
		{
			mediaConnector.Connect(audioReceiver, receiver);
		}

		public void DisconnectReceiver(IAudioReceiver receiver)
		{
			mediaConnector.Disconnect(audioReceiver, receiver);
		}

		public void SendBeep()
		{
			tonePlayer.PlayTone();
		}

		private void InitMedia()
		{
			mediaConnector = new MediaConnector();
			audioSender = new PhoneCallAudioSender();
			audioReceiver = new PhoneCallAudioReceiver();
			audioSender.AttachToCall(call);
			audioReceiver.AttachToCall(call);
			tonePlayer = new OzTonePlayer();
			// The tone player stays connected to the call's sender for the whole call, so SendBeep
			// works in any state.
			mediaConnector.Connect(tonePlayer, audioSender);
		}

		private void DisposeMedia()
		{
			mediaConnector.Dispose();
			tonePlayer.Dispose();
			audioSender.Detach();
			audioSender.Dispose();
			audioReceiver.Detach();
			audioReceiver.Dispose();
		}

		private void CallStateChanged(object sender, CallStateChangedArgs e)
		{
			lock (sync)
			{
				if (currentState != null)
				{
					// The current state sees the change before cleanup runs.
					currentState.CallStateChanged(e.State);
				}
				if (CallStateEx.IsCallEnded(e.State))
				{
					if (hangUpByService)
					{
						OzLogger.Log(C.LogSource, LogLevel.Debug, "Local hangup");
					}
					else
					{
						OzLogger.Log(C.LogSource, LogLevel.Debug, "Remote hangup");
					}
					CleanUp();
				} 
			} 
		}

		private void CleanUp()
		{
			// The lock is re-entrant, so calling this from CallStateChanged, which already holds
			// it, does not deadlock.
			lock (sync)
			{
				try
				{
					call.CallStateChanged -= CallStateChanged;
					DisposeMedia();
					DeleteTempFile();
				}
				catch (Exception)
				{
				}
			} 
			// Completed is raised outside the lock and after cleanup, even if cleanup threw.
			OnCompleted();
		}

		private void DeleteTempFile()
		{
			try
			{
				if (tempRecordFileName == null)
				{
					return;
				}
				System.IO.File.Delete(tempRecordFileName);
			}
			catch (Exception)
			{
			}
		}

		private void OnCompleted()
		{
			if (Completed != null)
			{
				Completed(this, EventArgs.Empty);
			}
		}
	}
}

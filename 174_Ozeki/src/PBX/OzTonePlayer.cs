/*
 * Produces a tone as audio. A DtmfEventWavePlayer feeds a MediaConnector into this handler, which
 * passes each received chunk straight on with SendData.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
	public class OzTonePlayer : AudioHandler
	{
		private MediaConnector connector;
		private DtmfEventWavePlayer dtmfPlayer;
		private AudioFormat audioFormat;

		public OzTonePlayer()
            : base(null)
		{
			audioFormat = new AudioFormat();
            SetReceiveFormats(new[] { audioFormat });
			connector = new MediaConnector();

			dtmfPlayer = new DtmfEventWavePlayer();

			connector.Connect(dtmfPlayer, this);
		}

        public override void OnDataReceived(object sender, AudioData data)
        {
            SendData(data);
        }

		protected override void Dispose(bool disposing)
		{
			connector.Dispose();

			if (dtmfPlayer != null)
			{
				dtmfPlayer.Dispose();
				dtmfPlayer = null;
			}

			audioFormat = null;
            base.Dispose(disposing);
		}

		/// <summary>
		/// Plays DTMF event 0 for about half a second and blocks the calling thread meanwhile. The
		/// null check after sleeping covers the player being disposed during that wait.
		/// </summary>
		public void PlayTone()
		{
			if (dtmfPlayer == null)
				return;

			dtmfPlayer.Start(0);
			Thread.Sleep(500);
		    if (dtmfPlayer != null)
				dtmfPlayer.Stop();
		}

        public override AudioFormat GetAudioFormat()
        {
            return audioFormat;
        }
	}
}

/*
 * Records received audio by queuing each packet onto a dedicated write thread, named after the
 * file path, which appends it to an AudioMdatFile and keeps the first packet's timestamp. Dispose
 * stops reception and kills that thread before disposing the file.
 */
using Ozeki.Common;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// Class <c>MPEG4AudioRecorder</c> writes the received audio into a media data file of the MPEG4 format.
    /// </summary>
    internal class MPEG4AudioRecorder : AudioReceiver
    {
        /// <summary>
        /// Stays 0 until Dispose swaps it to 1; queued write actions check it and skip writing once
        /// disposal has begun.
        /// </summary>
        private int disposed = 0;
        private AudioMdatFile _mdat = null;

        private uint? firstAudioTs = null;
        private IOzThread _writeThread;

        public uint FirstAudioTs
        {
            // Reads 0 until a first packet has been handled on the write thread.
            get { return (uint)(firstAudioTs == null ? 0 : firstAudioTs); }
        }

        private object sync = new object();

        bool _shouldReceive = true;

        public MPEG4AudioRecorder(AudioMdatFile mdat, AudioFormat audioFormat)
        {
            _mdat = mdat;

            _writeThread = OzThreadFactory.CreateThread(_mdat.Path);
            _writeThread.Launch();

            this.SetReceiveFormats(audioFormat);
        }

        protected override void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first Dispose call proceed.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            StopAndWait();

            _mdat.Dispose();

            base.Dispose(disposing);
        }

        public void StopAndWait()
        {
            _shouldReceive = false;
            _writeThread.Kill(0, true);
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            if (!_shouldReceive)
                return;

            _writeThread.ExcuteOnThread("MPEG4AudioRecorder/OnDataReceived", () =>
                {
                    if (disposed == 1)
                        return;

                    // Only the first packet written sets this.
                    if (firstAudioTs == null)
                        firstAudioTs = data.Timestamp;

                    _mdat.WriteAudioPacket(data, data.Timestamp);
                });
        }
    }
}

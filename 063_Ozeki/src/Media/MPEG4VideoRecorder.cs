/*
 * Receives video frames and stores them as H264 packets in a VideoMdatFile. Two threads, both
 * named after the mdat path, split the work. The transcode thread copies each frame, counts it,
 * records the first timestamp and the stream format, and transcodes it to H264. Each resulting
 * packet is handed to the write thread, which appends it to the mdat. SetFormat also sets
 * H264TranscodeRequired, which the owner reads when multiplexing. StopAndWait stops intake and
 * kills both threads; Dispose also releases the decoder and the mdat.
 */
using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    class MPEG4VideoRecorder : VideoReceiver
    {
        private int _disposed;
        private IOzThread _transcodethread;
        private IOzThread _writeThread;
        private readonly VideoMdatFile _mdat;
        private readonly object _sync = new object();
        private bool _shouldReceive = true;
        private H263Decoder h263Decoder;
        private uint? firstVideoTs = null;

        /// <summary>
        /// Reads 0 until the first frame has been handled on the transcode thread.
        /// </summary>
        public uint FirstVideoTs {
            get { return firstVideoTs ?? 0; }
        }
        public MPEG4VideoRecorder(VideoMdatFile mdat)
        {
            _writeThread = OzThreadFactory.CreateThread(mdat.Path);
            _transcodethread = OzThreadFactory.CreateThread(mdat.Path + " transcode");
            _writeThread.Launch();
            _transcodethread.Launch();
            _mdat = mdat;
            h263Decoder = new H263Decoder();
            this.H264TranscodeRequired = false;
            SetReceiveFormats(new VideoFormat(VideoType.Unknown));
        }

        public int FramesCount { get; private set; }

        public bool H264TranscodeRequired { get; private set; }
        public VideoFormat Format { get; private set; }


        /// <summary>
        /// H264TranscodeRequired becomes true for any non-H264 frame, or when an H264 SPS differs
        /// from the first SPS seen. Once set it is never cleared.
        /// </summary>
        private void SetFormat(VideoData videoData) {
            SetVideoFormat(videoData);
            if (videoData.Format.CodecType != VideoType.H264) {
                this.H264TranscodeRequired = true;
                return;
            }
            if (videoData.Format.CodecType == VideoType.H264 && !this.H264TranscodeRequired) {
                if (H264Sps.NaluIsSps(videoData.Data)) {
                    H264Sps sps = new H264Sps(videoData.Data);
                    if (firstSps == null) {
                        firstSps = sps;
                    }
                    if (!sps.Equals(firstSps)) {
                        this.H264TranscodeRequired = true;
                    }

                }
            }
           
        }
        private H264Sps firstSps = null;
        private void SetVideoFormat(VideoData videoData)
        {
            // Format is set at most once, from the first frame that yields one.
            if (this.Format == null)
            {
                OzResolution resolution = null;
                switch (videoData.Format.CodecType)
                {
                    // An Unknown codec is taken as the format directly.
                    case VideoType.Unknown:
                        this.Format = videoData.Format;
                        return;
                    case VideoType.H264:
                        if (videoData.Format.Resolution != null)
                        {
                            this.Format = videoData.Format;
                            break;
                        }
                        // H264 frames without a resolution set the format only when the frame is
                        // an SPS. Other NAL units leave Format null until one arrives.
                        if (H264Sps.NaluIsSps(videoData.Data))
                        {
                            firstSps = new H264Sps(videoData.Data);
                            resolution = new OzResolution((int)firstSps.Width, (int)firstSps.Height);
                            this.Format = new VideoFormat(VideoType.H264, firstSps.FrameRate, resolution);
                            return;
                        }
                        return;
                    case VideoType.H263:
                    case VideoType.MPEG4:
                        // H263 and MPEG4 frames are decoded to learn size and frame rate; a failed
                        // decode leaves Format null. Both are recorded as MPEG4.
                        if (h263Decoder.Decode(videoData.Data) == null)
                        {
                            return;
                        }
                        resolution = new OzResolution((int)h263Decoder.CurrentWidth, h263Decoder.CurrentHeight);
                        this.Format = new VideoFormat(VideoType.MPEG4, h263Decoder.CurrentFrameRate, resolution);
                        return;
                }
            }
        }

        public void StopAndWait()
        {
            // Clearing this first makes new frames return at once and makes queued writes skip the
            // mdat.
            _shouldReceive = false;
            _transcodethread.Kill();
            _writeThread.Kill();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first call runs; it stops both threads before the decoder and mdat are
            // released.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            StopAndWait();
            h263Decoder.Dispose();
            _mdat.Dispose();
            base.Dispose(disposing);
        }

        
        protected override void OnDataReceived(object sender, VideoData data)
        {
            if (!_shouldReceive)
                return;

            _transcodethread.ExcuteOnThread("MPEG4AudioRecorder/OnDataReceived/_transcodethread", () =>
            {
                if (_disposed == 1)
                    return;
                // Not using incoming data, as we are not done with it, it'd be gc'd
                var held = new VideoData(data.Format, data.Data, data.Timestamp);
                var timestamp = held.Timestamp;
                // Frames are counted and their first timestamp kept even when they are later
                // dropped.
                FramesCount++;
                SetFormat(held);
                if (!firstVideoTs.HasValue) {
                    firstVideoTs = timestamp;
                
                }
                // The transcoder is built once, from the first known format. Frames that arrive
                // before any format is known are discarded here.
                if (_transcoder == null) {
                        if (this.Format == null)
                            return;
                        _transcoder = new H264Transcoder(this.Format.Width, this.Format.Height, this.Format.MaxFramerate, true);

                }
                

                VideoData packet = _transcoder.Transcode(held);
            

                held.Data = null;
                held = null;

                // A frame the transcoder returns nothing for is not written.
                if (packet == null)
                    return;

                _writeThread.ExcuteOnThread("MPEG4AudioRecorder/OnDataReceived/_writeThread", () =>
                {
                    // The flag is checked again because a write may be queued before StopAndWait
                    // and run after it.
                    if (_shouldReceive)
                        _mdat.WriteVideoPacket(packet, packet.Timestamp);
                });
            });
        }

        private H264Transcoder _transcoder = null;
        
    }
}

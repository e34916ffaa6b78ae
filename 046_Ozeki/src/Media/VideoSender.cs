/*
 * Works out a full format for each video frame and writes it onto the frame's Format before the
 * base sender sends it. H264 frames take their format from the latest sequence parameter set.
 * MPEG4 frames, and H263 or H263+ frames without a resolution, get theirs from a one-off decoder
 * probe. Other codecs pass through untouched. Each format is cached in a field and reused, and
 * frames that arrive before a format is known are dropped.
 */
using Ozeki.Common;
using System;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Class to implement sending video data and connect it with Ozeki Voip SIP SDK
    /// </summary>
    public abstract class VideoSender : AbstractMediaSender<VideoData, VideoFormat>, IVideoSender
    {
        /// <summary>
        /// One cached format per codec family. Each starts null and is filled by its Send method,
        /// so an instance holds state for the stream it carries.
        /// </summary>
        private VideoFormat _h264Format;
        private VideoFormat _mpeg4Format;
        private VideoFormat _h263Format;

        /// <summary>
        /// Method to send media data in format H264, H263, MPEG4
        /// </summary>
        /// <param name="data"></param>
        protected override void SendMediaData(VideoData data)
        {
            if (data.Format.CodecType == VideoType.H264)
            {
                SendH264Data(data);
            }
            else if (data.Format.CodecType == VideoType.H263 || data.Format.CodecType == VideoType.H263_plus)
            {
                SendH263Data(data);
            }
            else if (data.Format.CodecType == VideoType.MPEG4)
            {
                SendMPEG4Data(data);
            }
            else
            {
                base.SendMediaData(data);
            }
        }

        private void SendH264Data(VideoData data)
        {
            // Only a frame whose bytes form an SPS unit can change the format. Every other H264
            // frame just takes the format built from the latest SPS.
            if (H264Sps.NaluIsSps(data.Data))
            {
                var h264Sps = new H264Sps(data.Data);

                // The format is rebuilt only when width, height or frame rate differ. An SPS for
                // 1280x720 arriving after one for 640x480 creates a new object, while a repeated
                // identical SPS keeps the old one.
                if (_h264Format == null || h264Sps.Width != _h264Format.Width || h264Sps.Height != _h264Format.Height || h264Sps.FrameRate != _h264Format.MaxFramerate)
                {
                    _h264Format = new H264VideoFormat((H264Profile)((Int32)h264Sps.ProfileIdc),
                        (Int32)h264Sps.LevelIdc,
                        h264Sps.FrameRate,
                        0,
                        VideoQuality.Medium,
                        new OzResolution((Int32)h264Sps.Width, (Int32)h264Sps.Height));
                }
            }

            // Until the first SPS arrives no format exists, so those frames are dropped.
            if (_h264Format == null)
            {
                return;
            }

            data.Format = _h264Format;

            base.SendMediaData(data);
        }

        private void SendMPEG4Data(VideoData data)
        {
            if (_mpeg4Format == null)
            {
                // Without a codec factory the frame is dropped and the field stays null, so the
                // next MPEG4 frame tries the probe again.
                if (CodecFactoryWrapper.Instance == null)
                {
                    return;
                }

                IVideoDecoder decoder = CodecFactoryWrapper.Instance.CreateVideoDecoder(VideoType.MPEG4, "");
                
                // The decoder only reads the stream size from this frame and is disposed straight
                // away; nothing it decodes is sent.
                VideoStreamInfo videoStreamInfo = decoder.Init(data.Data);
                decoder.Dispose();

                // A height of zero counts as a failed probe: the frame is dropped and the next one
                // is probed.
                if (videoStreamInfo.Height == 0)
                {
                    return;
                }

                _mpeg4Format = new VideoFormat(VideoType.MPEG4,
                    new OzResolution(videoStreamInfo.Width, videoStreamInfo.Height),
                    OzPixelFormat.RGB24);
            }

            data.Format = _mpeg4Format;

            base.SendMediaData(data);
        }

        private void SendH263Data(VideoData data)
        {
            // H263 frames that already have a non-zero width and height pass through as they are.
            // The cached format keeps the codec type, H263 or H263+, of the frame that first
            // triggered the probe.
            if (data.Format.Resolution == null || data.Format.Resolution.Width == 0 || data.Format.Resolution.Height == 0)
            {
                if (_h263Format == null)
                {
                    if (CodecFactoryWrapper.Instance == null)
                    {
                        return;
                    }

                    IVideoDecoder decoder = CodecFactoryWrapper.Instance.CreateVideoDecoder(VideoType.H263, "");
                    VideoStreamInfo videoStreamInfo = decoder.Init(data.Data);
                    decoder.Dispose();

                    if (videoStreamInfo.Height == 0)
                    {
                        return;
                    }

                    _h263Format = new VideoFormat(data.Format.CodecType, new OzResolution(videoStreamInfo.Width,
                        videoStreamInfo.Height), OzPixelFormat.RGB24);
                }

                data.Format = _h263Format;
            }

            base.SendMediaData(data);
        }

        /// <summary>
        /// Method to add receiver to the sender
        /// </summary>
        /// <param name="receiver"></param>
        void IVideoSender.ReceiverConnected(IVideoReceiver receiver)
        {
            // The explicit interface members just forward to protected virtual methods that do
            // nothing here, so subclasses react to connections by overriding those.
            ReceiverConnected(receiver);
        }

        /// <summary>
        /// Method to remove receiver from the sender
        /// </summary>
        /// <param name="receiver"></param>
        void IVideoSender.ReceiverDisconnected(IVideoReceiver receiver)
        {
            ReceiverDisconnected(receiver);
        }

        /// <summary>
        /// Overridable method to implement receiver connection behavior
        /// </summary>
        /// <param name="receiver"></param>
        protected virtual void ReceiverConnected(IVideoReceiver receiver)
        {

        }

        /// <summary>
        /// Overridable method to implement receiver disconnection behavior
        /// </summary>
        /// <param name="receiver"></param>
        protected virtual void ReceiverDisconnected(IVideoReceiver receiver)
        {

        }

        /// <summary>
        /// Constructor of VideoSender
        /// </summary>
        protected VideoSender()
        {

        }
    }
}

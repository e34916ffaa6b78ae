/*
 * Converts incoming video frames to a destination codec, passing them through untouched while
 * stopped or when source and destination formats already match. The constructor fixes which input
 * formats are accepted and creates the decoders, plus an H.263 encoder or an H.264 transcoder for
 * the destination, and SetDestinationFormat swaps that encoder at run time. OnDataReceived takes
 * the source format from the first frame if none was given. It then either transcodes H.264
 * directly or decodes to uncompressed RGB through AnyToUncompressed and re-encodes. Dispose
 * releases each codec object that exists.
 */
using System;

namespace Ozeki.Media
{
    public class VideoCodecConverter : VideoHandler
    {
        private H263Decoder _h263Decoder;
        private H263Encoder _h263Encoder;
        private H264Decoder _h264Decoder;
        private H264Transcoder _h264Transcoder;
        private MPEG4Decoder _mpeg4Decoder;

        public bool IsRunning { get; private set; }

        public VideoFormat SourceFormat { get; private set; }

        public VideoFormat DestinationFormat { get; private set; }

        public bool ForceTranscode { get; private set; }

        public VideoQuality OutputQuality { get; private set; }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Processing stops while the encoder is replaced, so OnDataReceived passes frames through
        /// unchanged in the meantime; Start runs again at the end only when the converter was
        /// running on entry.
        /// </summary>
        public void SetDestinationFormat(VideoQuality new_quality, VideoFormat new_format = null)
        {
            bool was_running = IsRunning;
            if (was_running)
            {
                Stop();
            }

            // A null format, or one whose Width is zero, keeps the current destination, so a call
            // that only supplies a new quality rebuilds the encoder at the same size and codec.
            if (new_format == null || (new_format.Width == 0 && new_format.Width == 0))
            {
                new_format = DestinationFormat;
            }

            // Nothing is rebuilt when both the quality and the format equal the current ones.
            if (new_quality == OutputQuality && new_format.Equals(DestinationFormat))
            {
                return;
            }

            switch (new_format.CodecType)
            {
                case VideoType.H263:
                case VideoType.H263_1998:
                    // The old encoder, if any, is disposed before its replacement is created. The
                    // constructor creates one only when the destination was an H.263 type.
                    if (_h263Encoder != null) _h263Encoder.Dispose();
                    _h263Encoder = new H263Encoder(VideoType.H263);
                    // The quality level becomes a bits-per-pixel figure, which the encoder takes
                    // along with frame size and frame rate.
                    double pixel = VideoQualityConverter.ConvertToBitsPerPixel(new_quality);
                    _h263Encoder.Init(new_format.Width, new_format.Height,
                        new_format.MaxFramerate, pixel);
                    break;

                case VideoType.H264:
                    if (_h264Transcoder != null) _h264Transcoder.Dispose();
                    _h264Transcoder = new H264Transcoder(new_format.Width, new_format.Height,
                        new_format.MaxFramerate, ForceTranscode, new_quality);
                    break;

                // H.265, MJPEG and MPEG-4 destinations get no encoder here; only the stored
                // quality and format change below.
                case VideoType.H265:
                    break;

                case VideoType.MJPEG:
                    break;

                case VideoType.MPEG4_Visual:
                    break;
            }

            OutputQuality = new_quality;
            DestinationFormat = new_format;

            if (was_running)
            {
                Start();
            }
        }

        /// <summary>
        /// Leaves the source format unknown; OnDataReceived adopts it from the first frame that
        /// arrives while running.
        /// </summary>
        public VideoCodecConverter(VideoFormat destination_format, VideoQuality output_quality, bool force_transcode = false)
            : this(null, destination_format, output_quality, force_transcode)
        {
        }

        public VideoCodecConverter(VideoFormat source_format, VideoFormat destination_format,
            VideoQuality output_quality, bool force_transcode = false)
        {
            SourceFormat = source_format;
            DestinationFormat = destination_format;
            ForceTranscode = force_transcode;
            OutputQuality = output_quality;

            // With a known source, only that one format is accepted; otherwise uncompressed RGB,
            // H.264, both H.263 types and MPEG-4 are all offered.
            if (SourceFormat != null)
            {
                SetSupportedFormats(new[]
                {
                    SourceFormat,
                });
            }
            else
            {
                var uncompressed = new VideoFormat(VideoType.UncompressedRGB);
                var h264 = new VideoFormat(VideoType.H264);
                var h263 = new VideoFormat(VideoType.H263);
                var h263_1998 = new VideoFormat(VideoType.H263_1998);
                var mpeg4 = new VideoFormat(VideoType.MPEG4_Visual);

                SetSupportedFormats(new[]
                {
                    uncompressed,
                    h264,
                    h263,
                    h263_1998,
                    mpeg4,
                });
            }

            // Decoders are created whatever the formats, because the source codec may only be
            // learned from the first frame.
            _h263Decoder = new H263Decoder();
            _h264Decoder = new H264Decoder();
            _mpeg4Decoder = new MPEG4Decoder();

            // An encoder is built when the source is unknown, differs from the destination, or
            // transcoding is forced; DestinationFormat is dereferenced here, so it must not be
            // null in those cases.
            if (SourceFormat == null || SourceFormat.Equals(DestinationFormat) == false || force_transcode)
            {
                switch (DestinationFormat.CodecType)
                {
                    case VideoType.H265:
                    case VideoType.MJPEG:
                    case VideoType.MPEG4_Visual:
                        break;

                    case VideoType.H263:
                    case VideoType.H263_1998:
                        double pixelSize = VideoQualityConverter.ConvertToBitsPerPixel(output_quality);
                        _h263Encoder = new H263Encoder(VideoType.H263);
                        _h263Encoder.Init(DestinationFormat.Width, DestinationFormat.Height,
                            DestinationFormat.MaxFramerate, pixelSize);
                        break;

                    case VideoType.H264:
                        _h264Transcoder = new H264Transcoder(DestinationFormat.Width,
                            DestinationFormat.Height, DestinationFormat.MaxFramerate,
                            force_transcode, output_quality);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Expects SourceFormat to be set, which OnDataReceived ensures before calling. H.265,
        /// MJPEG and any unlisted type are returned as received rather than decoded.
        /// </summary>
        private VideoData AnyToUncompressed(VideoData data)
        {
            VideoType type = SourceFormat.CodecType;
            switch (type)
            {
                case VideoType.UncompressedRGB:
                    return data;

                case VideoType.H263:
                case VideoType.H263_1998:
                    return _h263Decoder.Decode(data);

                case VideoType.H264:
                    return _h264Decoder.Decode(data);

                case VideoType.H265:
                    return data;

                case VideoType.MPEG4_Visual:
                    return _mpeg4Decoder.Decode(data);

                default: // MJPEG
                    return data;
            }
        }

        ///<inheritdoc cref="VideoHandler.OnDataReceived(object, VideoData)"/>
        public override void OnDataReceived(object sender, VideoData data)
        {
            if (!IsRunning)
            {
                SendData(data);
                return;
            }

            // The first frame's format becomes the source, and the accepted format list narrows to
            // that single format.
            if (SourceFormat == null)
            {
                SourceFormat = data.Format;
                SetSupportedFormats(new[]
                {
                    SourceFormat,
                });
            }

            VideoData processed_data;

            // H.264 output goes through the transcoder whenever one exists, even when the source
            // already matches.
            if (DestinationFormat.CodecType == VideoType.H264 && _h264Transcoder != null)
            {
                processed_data = _h264Transcoder.Transcode(data);
                SendData(processed_data);
            }

            else if (SourceFormat.Equals(DestinationFormat) && !ForceTranscode)
            {
                SendData(data);
            }

            else
            {
                VideoData uncompressed = AnyToUncompressed(data);
                // Destination types without a case here, such as H.265 or MJPEG, send nothing for
                // this frame. An MPEG-4 destination forwards the original frame rather than the
                // decoded one.
                switch (DestinationFormat.CodecType)
                {
                    case VideoType.UncompressedRGB:
                        SendData(uncompressed);
                        break;

                    case VideoType.H263:
                    case VideoType.H263_1998:
                        processed_data = _h263Encoder.Encode(uncompressed);
                        SendData(processed_data);
                        break;

                    case VideoType.MPEG4_Visual:
                        SendData(data);
                        break;
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases codecs; the finalizer calls this with false, which
        /// frees nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_h263Decoder != null)
                {
                    _h263Decoder.Dispose();
                }

                if (_h263Encoder != null)
                {
                    _h263Encoder.Dispose();
                }

                if (_h264Decoder != null)
                {
                    _h264Decoder.Dispose();
                }

                if (_mpeg4Decoder != null)
                {
                    _mpeg4Decoder.Dispose();
                }

                if (_h264Transcoder != null)
                {
                    _h264Transcoder.Dispose();
                }
            }
        }

        ~VideoCodecConverter()
        {
            Dispose(false);
        }

        #endregion IDisposable
    }
}

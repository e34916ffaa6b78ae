/*
 * Builds audio and video encoders and decoders by matching a requested codec type to a concrete
 * codec class, and returns null for any type it has no case for. Video encoders are configured and
 * initialized before they are returned. Audio encoders and decoders share one path that wraps a
 * codec together with a format. For decoders, that format is rebuilt to describe the 16-bit PCM
 * the decoder produces, instead of the compressed input format.
 */
namespace Ozeki.Media
{
    public class CodecFactory : Ozeki.Media.CodecFactoryWrapper
    {
        /// <summary>
        /// Picks the encoder from format.CodecType; only H264, H263p and H263 are handled, so a
        /// caller must be ready for a null result.
        /// </summary>
        public override IVideoEncoder CreateVideoEncoder(VideoFormat format)
        {
            switch(format.CodecType)
            {
                case VideoType.H264:
                    // H264 is the only encoder that takes format-dependent settings, so it goes
                    // through a helper that also calls Init.
                    return this.createH264Encoder(format);          
                case VideoType.H263p:
                    return new H263Encoder(VideoType.H263p);
                case VideoType.H263:
                    return new H263Encoder(VideoType.H263);
                default: return null;
            }
        }

        /// <summary>
        /// Builds an H264 encoder from the format's prototype and initializes it with the format's
        /// size, frame rate and bitrate.
        /// </summary>
        private IVideoEncoder createH264Encoder(VideoFormat format)
        {
            H264Encoder encoder = new H264Encoder(format.EncoderPrototype);

            H264VideoFormat h264format = format as H264VideoFormat;

            // For a plain VideoFormat, which carries no profile or level, the encoder's own
            // Profile and Level are fed back into the init parameters so they keep their values.
            if (h264format == null)
            {
                H264EncoderInitParams i_params = new H264EncoderInitParams(format.Width, format.Height, format.MaxFramerate, format.MaxBitrate);
                i_params.Profile = encoder.Profile;
                i_params.Level = encoder.Level;
                encoder.Init(i_params);
            }
            else
            {
                H264EncoderInitParams i_params = new H264EncoderInitParams(h264format.Width, h264format.Height, h264format.MaxFramerate, h264format.MaxBitrate);
                // For an H264VideoFormat, the requested profile and level take the place of the
                // encoder's own.
                i_params.Profile = h264format.Profile;
                i_params.Level = h264format.Level;
                encoder.Init(i_params);
            }
            return encoder;
        }


        /// <summary>
        /// The fmtp string reaches only the H264 decoder; H263 and H263p share one decoder class,
        /// and MPEG4v has its own.
        /// </summary>
        public override IVideoDecoder CreateVideoDecoder(VideoType codecType, string fmtp = "")
        {
            switch(codecType)
            {
                case VideoType.H264:  return new H264Decoder(fmtp);
                case VideoType.H263:
                case VideoType.H263p: return new H263Decoder();
                case VideoType.MPEG4v: return new MPEG4Decoder();
                default: return null;
            }
        }

        public override IAudioEncoder CreateAudioEncoder(AudioFormat format)
        {
            // Encoders get the wrapper built from the caller's format unchanged.
            return this.CreateWrapper(format);
        }

        public override IAudioDecoder CreateAudioDecoder(AudioFormat format)
        {
            // Decoders take the same path with isDecoder set, which swaps in an output PCM format.
            return this.CreateWrapper(format, true);
        }

        /// <summary>
        /// Returns null whenever no codec object is built: for NONE, for types whose case only
        /// breaks, such as ILBC_30 and NELLY_8, and for types with no case.
        /// </summary>
        private AudioCodeWrapper CreateWrapper(AudioFormat format, bool isDecoder = false)
        {
            ICodec audioCodec = null;

            switch (format.AudioCodecType)
            {
                case AudioType.NONE:      return null;
                case AudioType.PCMU:      audioCodec = new CodecG711uLaw(); break;
                case AudioType.PREF_0:    audioCodec = new CodecGSM(); break;
                case AudioType.G723:      audioCodec = new CodecG723(ExAudioFormat.GetAudioCodecBitrate(format)); break;
                case AudioType.PCMA:      audioCodec = new CodecG711ALaw(); break;
                case AudioType.G722:      audioCodec = new CodecG722(ExAudioFormat.GetAudioCodecBitrate(format)); break;
                case AudioType.G728:      audioCodec = new CodecG728(); break;
                case AudioType.G729:      audioCodec = new CodecG729(); break;
                case AudioType.MPEG4_AAC: audioCodec = new MPEG4AACCodec(format.SampleRate, format.Channels, format.mpeg4_aac_conf); break;
                case AudioType.PREF_96:   audioCodec = new CodecSpeex(8000); break;
                // ILBC_20 builds a codec only when PacketizationTime is 20 or 30; any other value
                // leaves the codec null, so the method returns null.
                case AudioType.ILBC_20:
                    if (format.PacketizationTime == 20) audioCodec = new Ozeki.Media.CodeciLBC(format.PacketizationTime);
                    else if (format.PacketizationTime == 30) audioCodec = new Ozeki.Media.CodeciLBC(format.PacketizationTime); break;
                case AudioType.ILBC_30:   break;
                case AudioType.PREF_99:   audioCodec = new CodecSpeex(16000); break;
                case AudioType.NELLY_8:   break;
                case AudioType.L16:       audioCodec = new CodecL16(format.SampleRate, format.Channels); break;
                case AudioType.G726_16:   audioCodec = new CodecG726(16000); break;
                case AudioType.G726_24:   audioCodec = new CodecG726(24000); break;
                case AudioType.G726_32:   audioCodec = new CodecG726(32000); break;
                case AudioType.G726_40:   audioCodec = new CodecG726(40000); break;
                case AudioType.SPEEX_32K: audioCodec = new CodecSpeex(32000); break;
                case AudioType.OPUS_20:   audioCodec = new OpusCodec(format.AudioCodecBitrate, format.Channels, format.SampleRate); break;
                default: break;
            }

            if(audioCodec == null) return null;

            // The decoder format defaults to 8000 Hz mono; the switch below raises the rate for
            // some types.
            if(isDecoder)
            {
                int sampleRate = 8000;
                int channels = 1;
                switch (format.AudioCodecType)
                {
                    case AudioType.MPEG4_AAC: sampleRate = format.SampleRate; break;
                    case AudioType.PREF_96: sampleRate = 8000; break;
                    case AudioType.ILBC_20:
                    case AudioType.ILBC_30: sampleRate = 8000; break;
                    case AudioType.PREF_99: sampleRate = 16000; break;
                    case AudioType.NELLY_8: sampleRate = 8000; break;
                    case AudioType.L16: sampleRate = format.SampleRate; break;
                    case AudioType.G726_16: sampleRate = 8000; break;
                    case AudioType.G726_24: sampleRate = 8000; break;
                    case AudioType.G726_32: sampleRate = 8000; break;
                    case AudioType.G726_40: sampleRate = 8000; break;
                    case AudioType.SPEEX_32K: sampleRate = 32000; break;
                    // Only Opus keeps the caller's channel count; AAC and L16 keep their sample
                    // rate but become mono.
                    case AudioType.OPUS_20: sampleRate = format.SampleRate; channels = format.Channels; break;
                    default: break;
                }
                // Example: a PREF_99 decoder with 20 ms packets gets AudioFormat(16000, 1, 16,
                // 20); an AAC format at 44100 Hz stereo becomes 44100 Hz, 1 channel, 16 bits.
                format = new AudioFormat(sampleRate, channels, 16, format.PacketizationTime);
            }

            return new AudioCodeWrapper(audioCodec, format);
        }
    }
}

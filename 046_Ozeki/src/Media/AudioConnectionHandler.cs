/*
 * Fans out each audio packet from one sender to every connected receiver, converting it when a
 * receiver cannot take the packet's format. Each sent packet runs the event handler, which keeps a
 * small list of the versions already produced for that packet, so receivers wanting the same
 * format share one conversion. Conversion runs in three stages, each backed by a long-lived cache:
 * decode to PCM, convert the PCM to the target sample rate, channels and bit rate, then encode to
 * the receiver's chosen format. Adding or removing a receiver also notifies both the sender and
 * the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki.Media
{
    internal class AudioConnectionHandler : MediaConnectionHandler<IAudioSender, IAudioReceiver>
    {
        private AudioDecoderCache _decoderCache;
        private AudioDataConverterCache _dataConverterCache;
        private AudioEncoderCache _encoderCache;
        private int _disposed;

        public AudioConnectionHandler(IAudioSender audioSender)
            : base(audioSender)
        {
            _decoderCache = new AudioDecoderCache();
            _dataConverterCache = new AudioDataConverterCache();
            _encoderCache = new AudioEncoderCache();
            audioSender.MediaDataSent += mediaSender_MediaDataSent;
        }

        private void mediaSender_MediaDataSent(object sender, AudioData data)
        {
            if (!ValidateAudioData(data))
            {
                return;
            }

            // Holds every version of this packet made so far, starting with the original. The
            // conversion stages append to it, so a later receiver wanting the same format gets the
            // cached item instead of a new conversion.
            List<AudioData> audioDataCache = new List<AudioData>(1);
            audioDataCache.Add(data);

            foreach (IAudioReceiver mediaReceiver in mediaReceivers)
            {
                if (ValidateMediaReceiver(mediaReceiver))
                {

                    // Stays true only when no cached version matched this receiver. The first
                    // match is delivered and ends the search.
                    bool SameDataFormatCanBeUsed = true;
                    foreach (AudioData cachedData in audioDataCache)
                    {
                        if (IsSupportedFormat(cachedData, mediaReceiver))
                        {
                            mediaReceiver.OnDataReceived(sender, cachedData);
                            SameDataFormatCanBeUsed = false;
                            break;
                        }
                    }
                    if (SameDataFormatCanBeUsed)
                    {
                        // A null result means some stage could not produce data for this receiver,
                        // so it gets nothing for this packet while the others still do.
                        AudioData filtered = ConvertAudio(data, audioDataCache, mediaReceiver);
                        if (filtered == null)
                        {
                            continue;
                        }
                        mediaReceiver.OnDataReceived(sender, filtered);
                    }

                }
            }
        }

        private AudioData ConvertAudio(AudioData data, List<AudioData> audioDataCache, IAudioReceiver mediaReceiver)
        {
            // When decoding fails, ConvertFormat returns null and leaves selectedFormat null,
            // which makes EncodeData return null.
            AudioData decodedData = DecodeData(data, audioDataCache);

            decodedData = ConvertFormat(decodedData, audioDataCache, mediaReceiver, out AudioFormat selectedFormat);

            AudioData encodedData = EncodeData(decodedData, audioDataCache, selectedFormat);

            return encodedData;
        }

        private AudioData ConvertFormat(AudioData data, List<AudioData> audioDataCache, IAudioReceiver mediaReceiver, out AudioFormat selectedFormat)
        {
            selectedFormat = null;

            if (data == null)
            {
                return null;
            }

            // The conversion step works on PCM only; this exception is not caught here and
            // propagates out of the event handler.
            if (data.Format.AudioCodecType != AudioType.PCM)
            {
                throw new InvalidOperationException();
            }

            AudioFormat audioTargetFormat;
            // Select format
            {
                // The receiver's PCM formats are preferred. If one matches the data's bit rate,
                // channels and sample rate, the data is returned unchanged with its own format as
                // the selection, and EncodeData then finds that same item in the packet list, so
                // no converter or encoder runs.
                List<AudioFormat> PCMReceiveFormats = new List<AudioFormat>();
                foreach (AudioFormat format in mediaReceiver.ReceiveFormats)
                {
                    if (format.AudioCodecType == AudioType.PCM)
                    {
                        PCMReceiveFormats.Add(format);
                    }
                }
                if (PCMReceiveFormats.Count > 0)
                {
                    foreach (AudioFormat format in PCMReceiveFormats)
                    {
                        // For example, 8000 Hz mono PCM offered to receiver formats of 16000 Hz
                        // mono PCM and 8000 Hz mono PCM, all with equal bit rates, matches the
                        // second entry. Offered only the first, nothing matches and that first PCM
                        // format becomes the target.
                        if (data.Format.BitRate == format.BitRate &&
                            data.Format.Channels == format.Channels &&
                            data.Format.SampleRate == format.SampleRate)
                        {
                            selectedFormat = data.Format;
                            return data;
                        }
                    }

                    audioTargetFormat = PCMReceiveFormats.FirstOrDefault();
                }
                else
                {
                    // With no PCM formats at all, the receiver's first format of any codec becomes
                    // the target, and the encoder stage produces it later.
                    audioTargetFormat = mediaReceiver.ReceiveFormats.FirstOrDefault();
                }
                if (audioTargetFormat == null)
                {
                    return null;
                }

                selectedFormat = audioTargetFormat;
            }

            AudioFormat dataConverterTargetFormat = selectedFormat;
            // For an encoded target, the converter must produce the encoder's input format, which
            // the encoder cache supplies; a PCM target is produced directly.
            if (dataConverterTargetFormat.AudioCodecType != AudioType.PCM)
            {
                dataConverterTargetFormat = _encoderCache.GetInputFormatForEncodedFormat(dataConverterTargetFormat);
            }

            // Converters are looked up by source format, target format and the receiver's
            // converter type; if none is available, this receiver gets no data.
            IAudioDataConverter converter = _dataConverterCache.CreateOrGet(data.Format, dataConverterTargetFormat, mediaReceiver.ConverterType);
            if (converter == null)
            {
                return null;
            }

            byte[] convertedData = converter.Convert(data.Data);
            if (convertedData != null)
            {
                // The result takes the target's sample rate, channels, bit rate and packetization
                // time, keeps the source timestamp, and is appended to the packet list for reuse.
                AudioData convertedAudioData = new AudioData(new AudioFormat(
                            sampleRate: dataConverterTargetFormat.SampleRate,
                            channels: dataConverterTargetFormat.Channels,
                            bitRate: dataConverterTargetFormat.BitRate,
                            packetizationTime: dataConverterTargetFormat.PacketizationTime),
                            convertedData,
                            data.Timestamp);
                audioDataCache.Add(convertedAudioData);

                return convertedAudioData;
            }
            return null;
        }

        private AudioData DecodeData(AudioData data, List<AudioData> audioDataCache)
        {
            if (data.Format.AudioCodecType == AudioType.PCM)
            {
                return data;
            }

            // Any PCM version already in the packet list is reused, so a compressed packet is
            // decoded at most once per send while decoding succeeds.
            AudioData decodedData = audioDataCache.FirstOrDefault(item => item.Format.AudioCodecType == AudioType.PCM);
            if (decodedData != null)
            {
                return decodedData;
            }

            decodedData = _decoderCache.Decode(data);
            if (decodedData != null)
            {
                audioDataCache.Add(decodedData);
            }
            return decodedData;
        }

        private AudioData EncodeData(AudioData data, List<AudioData> audioDataCache, AudioFormat selectedFormat)
        {
            if (selectedFormat == null)
            {
                return null;
            }

            // A version already in the packet list with the selected format is returned as is;
            // this also covers the case where ConvertFormat kept the data unchanged.
            AudioData encodedData = audioDataCache.FirstOrDefault(item => item.Format == selectedFormat);
            if (encodedData != null)
            {
                return encodedData;
            }

            encodedData = _encoderCache.Encode(data, selectedFormat);
            if (encodedData != null)
            {
                audioDataCache.Add(encodedData);
            }
            return encodedData;
        }

        private bool ValidateAudioData(AudioData e)
        {
            if (e == null)
            {
                return false;
            }

            if (e.Data == null)
            {
                return false;
            }

            if (e.Format == null)
            {
                return false;
            }
            return true;
        }

        private bool ValidateMediaReceiver(IAudioReceiver mediaReceiver)
        {
            if (mediaReceiver == null)
            {
                return false;
            }

            if (mediaReceiver.ReceiveFormats == null)
            {
                return false;
            }

            if (mediaReceiver.ReceiveFormats.Count == 0)
            {
                return false;
            }
            return true;
        }

        private bool IsSupportedFormat(AudioData audioData, IAudioReceiver audioReceiver)
        {
            foreach (AudioFormat receiveFormat in audioReceiver.ReceiveFormats)
            {
                // A receive format with Unknown codec type accepts any data, so such a receiver
                // always gets the first cached item, which is the original packet.
                if (audioData.Format == receiveFormat || receiveFormat.AudioCodecType == AudioType.Unknown)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool AddReceiver(IAudioReceiver receiver)
        {
            // The sender and receiver are told about the connection only when the receiver was
            // newly added, so a repeated add notifies nobody.
            bool receiverAdded = base.AddReceiver(receiver);
            if (receiverAdded)
            {
                mediaSender.ReceiverConnected(receiver);
                receiver.SenderConnected(mediaSender);
            }
            return receiverAdded;
        }

        public override bool RemoveReceiver(IAudioReceiver receiver)
        {
            bool receiverRemoved = base.RemoveReceiver(receiver);
            if (receiverRemoved)
            {
                mediaSender.ReceiverDisconnected(receiver);
                receiver.SenderDisconnected(mediaSender);
            }
            return receiverRemoved;
        }

        protected override void Dispose(bool disposing)
        {
            // CompareExchange lets only the first call through. A finalizer call (disposing false)
            // skips unsubscribing and cache disposal and only reaches the base.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
            {
                return;
            }

            if (disposing)
            {
                if (mediaSender != null)
                {
                    mediaSender.MediaDataSent -= mediaSender_MediaDataSent;
                }
                _decoderCache.Dispose();
                _encoderCache.Dispose();
                _dataConverterCache.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Fans out each video frame from one sender to every connected receiver, converting it to the
 * format a selector picked for that receiver. A frame lacking a resolution first gets one from an
 * H264 header, from an IP camera's fmtp string or from a trial decode, and frames FixFormat
 * rejects are dropped. The per-receiver targets are recomputed when the source format, the
 * receivers or their formats change. Conversion decodes, resizes and encodes, caching each result
 * by format for the rest of the frame. H264 data is split at four-byte start codes before
 * delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki.Media
{
    internal class VideoConnectionHandler : MediaConnectionHandler<IVideoSender, IVideoReceiver>
    {
        VideoDecoderCache decoderCache;
        VideoConverterCache converterCache;
        VideoEncoderCache encoderCache;

        /// <summary>
        /// Target format per receiver as chosen by VideoFormatSelector; a receiver missing from the
        /// map, or mapped to null, gets the frame unconverted.
        /// </summary>
        Dictionary<IVideoReceiver, VideoFormat> receiverFormats;
        /// <summary>
        /// Format of the last accepted frame. It is null until the first frame passes FixFormat,
        /// and until then FindReceiverFormats does nothing.
        /// </summary>
        VideoFormat currentSourceFormat;
        /// <summary>
        /// Versions of the current frame keyed by format; cleared at the start of each frame, so
        /// receivers share conversions only within one frame.
        /// </summary>
        Dictionary<VideoFormat, VideoData> videoDataCache;
        private IVideoSender videoSender;

        public VideoConnectionHandler(IVideoSender videoSender)
            : base(videoSender)
        {
            decoderCache = new VideoDecoderCache();
            converterCache = new VideoConverterCache();
            encoderCache = new VideoEncoderCache();

            receiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            videoDataCache = new Dictionary<VideoFormat, VideoData>();
            videoSender.MediaDataSent += SenderMediaDataSent;
            this.videoSender = videoSender;
        }

        public override bool AddReceiver(IVideoReceiver receiver)
        {
            // Each change to this receiver's receive formats rebuilds the whole target map.
            receiver.ReceiveFormatsChanged += ReceiverOnSupportedFormatChanged;

            if (base.AddReceiver(receiver))
            {
                FindReceiverFormats();
                mediaSender.ReceiverConnected(receiver);
                receiver.SenderConnected(mediaSender);
                return true;
            }
            return false;
        }

        public override bool RemoveReceiver(IVideoReceiver receiver)
        {
            receiver.ReceiveFormatsChanged -= ReceiverOnSupportedFormatChanged;

            bool receiverRemoved = base.RemoveReceiver(receiver);
            if (receiverRemoved)
            {
                mediaSender.ReceiverDisconnected(receiver);
                receiver.SenderDisconnected(mediaSender);
            }
            return receiverRemoved;
        }

        private void ReceiverOnSupportedFormatChanged(object sender, EventArgs eventArgs)
        {
            FindReceiverFormats();
        }

        private void FindReceiverFormats()
        {
            if (currentSourceFormat == null)
            {
                return;
            }
            var formatSelector = new VideoFormatSelector(mediaReceivers);
            // The map is replaced wholesale, with the sender's type name and the current source
            // format as inputs to the selector.
            receiverFormats = formatSelector.GetReceiverFormats(mediaSender.GetType().Name, currentSourceFormat);
        }

        private void SenderMediaDataSent(object sender, VideoData data)
        {
            // Only an IPCameraVideoSender supplies an fmtp string; for any other sender it stays
            // empty, which disables the fmtp paths in FixFormat.
            string fmtp = string.Empty;

            if (sender is IPCameraVideoSender)
            {
                fmtp = ((IPCameraVideoSender)sender).Fmtp;
            }
            

            if (!ValidateVideoData(data))
            {
                return;
            }

            if (!FixFormat(data, fmtp))
            {
                return;
            }

            // A new source format invalidates the chosen targets, so they are recomputed before
            // delivery; receivers added before the first frame get their targets here.
            if (currentSourceFormat == null || currentSourceFormat != data.Format)
            {
                currentSourceFormat = data.Format;
                FindReceiverFormats();
            }

            videoDataCache.Clear();
            foreach (IVideoReceiver mediaReceiver in mediaReceivers)
            {
                if (ValidateMediaReceiver(mediaReceiver))
                {
                    VideoFormat destFormat = null;
                    if (receiverFormats.ContainsKey(mediaReceiver))
                    {
                        destFormat = receiverFormats[mediaReceiver];
                    }

                    if (destFormat == null)
                    {
                        SendDataToReceiver(sender, mediaReceiver, data);
                    }
                    else
                    {

                        // A version already made for this destination format in this frame is
                        // reused; a failed conversion sends nothing to this receiver.
                        if (videoDataCache.ContainsKey(destFormat))
                        {
                            SendDataToReceiver(sender, mediaReceiver, videoDataCache[destFormat]);
                        }
                        else
                        {
                            VideoData filteredData = ConvertVideo(data, videoDataCache, destFormat, fmtp);
                            if (filteredData != null)
                            {
                                SendDataToReceiver(sender, mediaReceiver, filteredData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the frame may be delivered, possibly after replacing data.Format on the
        /// passed object; a frame that already has a resolution passes untouched.
        /// </summary>
        private bool FixFormat(VideoData data, string fmtp)
        {
            if (data.Format.Resolution != null)
            {
                return true;
            }

            if (data.Format.CodecType ==  VideoType.H264)
            {
                // H264 is handled here only for a header unit or when an fmtp string exists; other
                // H264 frames fall to the end, which needs a known source format. For example,
                // with no fmtp, frames arriving before the first header unit are dropped.
                if (Common.H264Sps.NaluIsSps(data.Data) || !string.IsNullOrEmpty(fmtp))
                {
                    if (Common.H264Sps.NaluIsSps(data.Data))
                    {
                        Common.H264Sps sps = new Common.H264Sps(data.Data);
                        // The parsed size is used only when neither dimension is 1; otherwise the
                        // format is left as it came, yet the frame is still accepted.
                        if (sps.Width != 1 && sps.Height != 1) 
                        {
                            OzResolution resolution = new OzResolution((int)sps.Width, (int)sps.Height);
                            data.Format = data.Format.Modify(resolution, sps.FrameRate, 0);
                        }
                    }

                    if (!string.IsNullOrEmpty(fmtp))
                    {
                        // The first time, the decoder is registered with the fmtp string, and its
                        // reported resolution, frame rate and bitrate are copied into the format
                        // before registering again with the updated frame. After that, the known
                        // source format is reused.
                        if (currentSourceFormat == null)
                        {
                            if (decoderCache.AddDecoder(data, fmtp))
                            {
                                var format = decoderCache.GetDecoderFormat(data);
                                data.Format = data.Format.Modify(format.Resolution, format.MaxFramerate, format.MaxBitrate);
                                decoderCache.AddDecoder(data, fmtp);
                            }
                        }
                        else
                        {
                            data.Format = currentSourceFormat;
                        }
                    }

                    return true;
                }
            }
            else if (data.Format.CodecType == VideoType.H263 || data.Format.CodecType == VideoType.H263_plus || data.Format.CodecType == VideoType.MPEG4)
            {
                // For these codecs, the first frame is decoded once to learn its resolution, frame
                // rate and bitrate, and a null result or any exception drops it. Once a source
                // format is known, the frame falls through and takes that format.
                if (currentSourceFormat == null)
                {
                    try
                    {
                        VideoData decoded = decoderCache.Decode(data, "");
                        if (decoded == null)
                        {
                            return false;
                        }
                        data.Format = data.Format.Modify(decoded.Format.Resolution, decoded.Format.MaxFramerate, decoded.Format.MaxBitrate);
                    }
                    catch
                    {
                        return false;
                    }

                    return true;
                }
            }

            // All other cases, including codecs not named above, need a source format from an
            // earlier frame and adopt it.
            if (currentSourceFormat == null)
            {
                return false;
            }
            data.Format = currentSourceFormat;

            return true;
        }

        private static void SendDataToReceiver(object sender, IVideoReceiver receiver, VideoData data)
        {
            // H264 data that begins with a 00 00 00 01 start code is delivered one unit at a time,
            // each without its start code and with the frame's format and timestamp; other data
            // goes out in one call.
            if (data.Format.CodecType == VideoType.H264)
            {
                if (H264SplittingIsNeeded(data))
                {
                    List<byte[]> splittedNalUnits = Split(data.Data);
                    for (int i = 0; i < splittedNalUnits.Count; i++)
                    {
                        VideoData splittedVideoData = new VideoData(data.Format, splittedNalUnits[i], data.Timestamp);
                        receiver.OnDataReceived(sender, splittedVideoData);
                    }
                }
                else
                {
                    receiver.OnDataReceived(sender, data);
                }
            }
            else
            {
                receiver.OnDataReceived(sender, data);
            }
        }

        private VideoData ConvertVideo(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, VideoFormat destFormat, string fmtp = "")
        {
            // Any exception in decoding, resizing or encoding yields null, so the failing receiver
            // is skipped for this frame only.
            try
            {
                VideoData decodedData = DecodeData(data, videoDataCache, fmtp);
                if (decodedData == null)
                {
                    return null;
                }

                decodedData = ResizeData(decodedData, videoDataCache, destFormat.Resolution);
                return EncodeData(decodedData, videoDataCache, destFormat);
            }
            catch
            {
                return null;
            }
        }

        private VideoData DecodeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, string fmtp = "")
        {
            if (data.Format.CodecType == VideoType.Uncompressed)
            {
                return data;
            }

            // An uncompressed version with the same resolution, already made this frame, is reused
            // instead of decoding again.
            VideoData decodedData = videoDataCache.Values.FirstOrDefault(item => item.Format.CodecType == VideoType.Uncompressed && item.Format.Resolution == data.Format.Resolution);

            if (decodedData != null) 
            {
                return decodedData;
            }

            decodedData = decoderCache.Decode(data, "");
            if (decodedData != null)
            {
                if (!videoDataCache.ContainsKey(decodedData.Format))
                {
                    videoDataCache.Add(decodedData.Format, decodedData);
                }
            }
            return decodedData;
        }

        private VideoData ResizeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, OzResolution destResolution)
        {
            VideoData decodedData = Resize(data, destResolution);
            if (decodedData != null)
            {
                if (!videoDataCache.ContainsKey(decodedData.Format))
                {
                    videoDataCache.Add(decodedData.Format, decodedData);
                }
            }
            return decodedData;
        }

        private VideoData Resize(VideoData data, OzResolution destResolution)
        {
            if (data.Format.Resolution == destResolution)
            {
                return data;
            }
            return converterCache.Resize(data, destResolution);
        }

        private VideoData EncodeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, VideoFormat selectedFormat)
        {
            // An uncompressed target needs no encoding, so the resized frame is the result.
            if (selectedFormat.CodecType == VideoType.Uncompressed)
            {
                return data;
            }

            VideoData encodedData = encoderCache.Encode(data, selectedFormat);
            if (encodedData != null)
            {
                // Results are cached under their own format. A later receiver's lookup by
                // destination format hits only when the encoder's output format equals that
                // destination as a dictionary key.
                if (!videoDataCache.ContainsKey(encodedData.Format))
                {
                    videoDataCache.Add(encodedData.Format, encodedData);
                }
            }
            return encodedData;
        }

        private static bool ValidateMediaReceiver(IVideoReceiver mediaReceiver)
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

        private static bool ValidateVideoData(VideoData e)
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

        private static bool H264SplittingIsNeeded(VideoData data)
        {
            if (data.Format.CodecType != VideoType.H264)
            {
                throw new InvalidOperationException();
            }

            if (data.Data.Length < 4)
            {
                return false;
            }

            byte[] bytes = data.Data;
            return bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 1;
        }

        private static List<int> SearchPattern(byte[] data)
        {
            List<int> indexes = new List<int>();
            // Stops three bytes before the end so data[i + 3] stays in range; only four-byte start
            // codes are found.
            for (int i = 0; i < data.Length - 3; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 0 && data[i + 3] == 1)
                {
                    indexes.Add(i);
                }
            }
            return indexes;
        }

        private static List<byte[]> Split(byte[] array)
        {
            List<byte[]> splittedArray;
            List<int> searchResult = SearchPattern(array);

            // Without any start code, the whole array is returned as a single part.
            if (searchResult.Count == 0)
            {
                splittedArray = new List<byte[]>(1) { array };
                return splittedArray;
            }
            
            splittedArray = new List<byte[]>(searchResult.Count);
            // Each part runs from just after a start code to the next start code or the end. For
            // example, bytes 00 00 00 01 A B 00 00 00 01 C give start codes at 0 and 6, so the
            // parts are A B (start 4, length 2) and C (start 10, length 1); bytes before the first
            // start code are not kept.
            for (int i = 0; i < searchResult.Count; i++)
            {
                int startIndex = searchResult[i] + 4;
                int length = 0;
                if (i == searchResult.Count - 1)
                {
                    length = array.Length - startIndex;
                }
                else
                {
                    length = searchResult[i + 1] - startIndex;
                }

                byte[] part = new byte[length];
                Array.Copy(array, startIndex, part, 0, length);
                splittedArray.Add(part);
            }

            return splittedArray;
        }

        int disposed = 0;

        protected override void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            // Managed cleanup, meaning unsubscribing and disposing the three caches, runs only for
            // an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                videoSender.MediaDataSent -= SenderMediaDataSent;
                mediaSender.MediaDataSent -= SenderMediaDataSent;
                if (decoderCache != null)
                {
                    decoderCache.Dispose();
                }
                if (encoderCache != null)
                {
                    encoderCache.Dispose();
                }
                if (converterCache != null)
                {
                    converterCache.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}

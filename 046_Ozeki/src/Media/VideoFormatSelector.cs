using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Selects the optimal video formats for video receivers based on the video format provided by the sender.
    /// Only formats which are supported by the source format will be selected (source format is the format head sends to the videoReceivers).
    /// </summary>
    public class VideoFormatSelector
    {
        /// <summary>
        /// Constructor for VideoFormatSelector.
        /// </summary>
        /// <param name="videoReceivers">The list of receiver connection to select video formats for.</param>
        public VideoFormatSelector(IEnumerable<IVideoReceiver> videoReceivers)
        {
            // The sequence is stored, not copied, so it is enumerated again on every
            // GetReceiverFormats call and reflects receivers added or removed since construction.
            this.videoReceivers = videoReceivers;
            logger = LogManager.GetLogger("Media.VideoFormatSelector." + GetHashCode());
        }

        /// <summary>
        /// Gets the optimal formats for receivers based on the format of a video source.
        /// </summary>
        /// <param name="sourceHandlerName">The handlername for Sender head to get the receiver formats for.</param>
        /// <param name="sourceFormat">The format which gets sent by the Sender head.</param>
        /// <returns></returns>
        public Dictionary<IVideoReceiver, VideoFormat> GetReceiverFormats(string sourceHandlerName, VideoFormat sourceFormat)
        {
            // Stored in a field because SupportedFormatsComparison and CreateCodecFormat read it;
            // calls running at the same time on one instance would overwrite each other's source
            // format.
            this.sourceFormat = sourceFormat;
            var directReceivers = new List<IVideoReceiver>(); //receivers which can receive the video in sourceFormat
            var preferredReceivers = new Dictionary<IVideoReceiver, List<VideoFormat>>(); //receivers with preferred formats stored in a list

            //collect preferred formats from all receivers and collect direct receivers if any
            LogManager.LogWithCode(logger, 56034, sourceHandlerName, sourceFormat.ToString());
            foreach (var receiver in videoReceivers)
            {
                // Receivers with no formats get no entry at all in the result, neither as direct
                // receivers nor with a chosen format.
                if (receiver.ReceiveFormats == null || receiver.ReceiveFormats.Count == 0)
                    continue;
                var preferredFormats = new List<VideoFormat>(receiver.ReceiveFormats);
                // Sorting puts the formats closest to the source first, so a direct match stops at
                // the best-ranked supported format and ties in GetOptimalFormats go to the earlier
                // one.
                preferredFormats.Sort(SupportedFormatsComparison);

                var directReceiver = false;
                foreach (var preferredFormat in preferredFormats)
                {
                    if (sourceFormat.Supports(preferredFormat))
                    {
                        LogManager.LogWithCode(logger, 56037, receiver.GetType().Name);
                        directReceiver = true;
                        directReceivers.Add(receiver);
                        break;
                    }
                }
                // Only receivers that cannot take the source format take part in the choice of
                // shared formats below.
                if (!directReceiver)
                    preferredReceivers.Add(receiver, preferredFormats);
            }

            //collects formats which can the receivers with no direct connection
            //1 receiver = 1 format, empty list if no match is found
            var destFormats = GetOptimalFormats(preferredReceivers);

            //select the best matching formats
            var uniqueFormats = FilterDuplicateFormats(destFormats);

            //assign receivers to received formats
            var receiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            // A receiver keeps the first unique format that supports its choice; the order of a
            // hash set is not fixed, so with overlapping formats the winner is not fixed either.
            foreach (var format in uniqueFormats)
            {
                var codecFormat = CreateCodecFormat(format);
                foreach (var receiver in destFormats.Keys)
                {
                    // A receiver whose optimal format is null is handed to Supports as null here,
                    // and receivers matched by no format stay out of the result.
                    if (format.Supports(destFormats[receiver]) && !receiverFormats.ContainsKey(receiver))
                    {
                        receiverFormats[receiver] = codecFormat;
                    }
                }
            }

            //add direct receivers with no format selected
            foreach (var directReceiver in directReceivers)
            {
                // A null value means the receiver takes the source stream as it is, with no
                // encoder; callers must test for null before using the format.
                receiverFormats.Add(directReceiver, null!);
            }

            LogManager.LogWithCode(logger, 56038, sourceHandlerName, receiverFormats.Count);
            return receiverFormats;
        }

        /// <summary>
        /// Creates a final format in which the video stream will be sent to the receivers.
        /// Fills resolution and maximal FPS if they were undefined by receiver.
        /// </summary>
        /// <param name="destFormat">Preferred receive format provided by video receiver.</param>
        /// <returns>Changed format in which the video stream will be sent to the receiver.</returns>
        private VideoFormat CreateCodecFormat(VideoFormat destFormat)
        {
            // Zero framerate and a null resolution mean the receiver left them open, so they are
            // taken from the source.
            var destFormatResolution = destFormat.Resolution;
            var destMaxFramerate = destFormat.MaxFramerate;
            var destMaxBitrate = destFormat.MaxBitrate;
            if (destFormatResolution is null)
            {
                destFormatResolution = sourceFormat!.Resolution;
            }
            // The framerate is also capped at the source rate, since encoding cannot add frames:
            // source 25 with a wish of 30 gives 25.
            if (destMaxFramerate == 0 || destMaxFramerate > sourceFormat!.MaxFramerate)
            {
                destMaxFramerate = sourceFormat!.MaxFramerate;
            }
            if (destFormat is H264VideoFormat h264videoFormat)
            {
                // For H.264 the bitrate is the smaller of the requested maximum and the value
                // derived from quality, resolution and framerate.
                int bitrateFromQuality = VideoQualityConverter.ConvertToBitrate(h264videoFormat.Quality, destFormatResolution!.Width, destFormatResolution.Height, destMaxFramerate);
                if (destMaxBitrate == 0 || bitrateFromQuality < destMaxBitrate)
                {
                    destMaxBitrate = bitrateFromQuality;
                }
            }
            return destFormat.Modify(destFormatResolution, destMaxFramerate, destMaxBitrate);
        }

        /// <summary>
        /// Filters format duplicates from given formats.
        /// If a single format has a superset of all other formats in a list then other formats will be removed.
        /// Uses ConcurrentHashSet because format list can be modified from other threads..
        /// </summary>
        /// <param name="optimalFormats">Possible duplicates. No formats will be modified or created in this function, only existing ones will be checked and removed.</param>
        /// <returns>Formats without duplicates ( a format being totally supported by another one). </returns>
        private static ConcurrentHashSet<VideoFormat> FilterDuplicateFormats(Dictionary<IVideoReceiver, VideoFormat> optimalFormats)
        {
            // Keeps one format out of each group where one format supports the others; a format
            // supported by a kept format is not added.
            ConcurrentHashSet<VideoFormat> formats = new ConcurrentHashSet<VideoFormat>();
            foreach (var checkedFormat in optimalFormats.Values)
            {
                bool alreadyAdded = false;
                foreach (var availableFormat in formats)
                {
                    // Formats are compared with ==, so the skip only applies when the operator
                    // reports the two as equal.
                    if (checkedFormat == availableFormat)
                        continue;
                    if (checkedFormat.Supports(availableFormat))
                    {
                        // The set is changed while it is enumerated; the loop depends on
                        // ConcurrentHashSet allowing this.
                        formats.TryRemove(availableFormat);
                        formats.TryAdd(checkedFormat);
                        alreadyAdded = true;
                    }
                    else
                    {
                        if (availableFormat.Supports(checkedFormat))
                        {
                            alreadyAdded = true;
                        }
                    }
                }
                if (!alreadyAdded)
                    formats.TryAdd(checkedFormat);
            }
            return formats;
        }

        /// <summary>
        /// Calculates optimal formats for receiver in preferred format list. Each receiver will be assigned single format.
        /// </summary>
        /// <param name="preferredFormats">Receiver with its preferred format list.</param>
        /// <returns>Map of receivers and their optimal formats. Can be empty.</returns>
        private Dictionary<IVideoReceiver, VideoFormat> GetOptimalFormats(Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            // Each receiver gets the preferred format that supports the most receivers; for
            // example, a format accepted by 3 receivers beats one accepted by 1.
            Dictionary<IVideoReceiver, VideoFormat> optimalFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            foreach (var receiver in preferredFormats.Keys)
            {
                int maxSupportedReceiverCount = 0;
                VideoFormat? optimalFormat = null;

                foreach (var preferredFormat in preferredFormats[receiver])
                {
                    int receiverCount = GetSupportedReceivers(preferredFormat, preferredFormats);
                    // The comparison is strict, so on a tie the earlier format in the sorted list
                    // wins; if no format supports any receiver the value stays null.
                    if (receiverCount > maxSupportedReceiverCount)
                    {
                        optimalFormat = preferredFormat;
                        maxSupportedReceiverCount = receiverCount;
                    }
                }
                if (optimalFormat is not null)
                {
                    LogManager.LogWithCode(logger, 56039, receiver.GetType().Name, optimalFormat.ToString());
                }
                else
                {
                    LogManager.LogWithCode(logger, 56040, receiver.GetType().Name);
                }

                // A null value is stored on purpose so the receiver still shows up as a key in the
                // result.
                optimalFormats.Add(receiver, optimalFormat!);
            }

            return optimalFormats;
        }

        /// <summary>
        /// Calculates how many receivers can have streams with provided format as source format.
        /// </summary>
        /// <param name="formatToSupport">Format which will be checked.</param>
        /// <param name="preferredFormats">Receiver with its prefered format list.</param>
        /// <returns>Number of supported receivers.</returns>
        private static int GetSupportedReceivers(VideoFormat formatToSupport, Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            int supportedReceivers = 0;
            foreach (var receiverPrefences in preferredFormats.Values)
            {
                // A receiver counts once, however many of its formats are supported.
                if (receiverPrefences.Any(formatToSupport.Supports))
                {
                    supportedReceivers++;
                }
            }

            return supportedReceivers;
        }
        /// <summary>
        /// Function which compares video formats for the purpose of finding the best possible format.
        /// </summary>
        /// <param name="format1"></param>
        /// <param name="format2"></param>
        /// <returns></returns>
        private int SupportedFormatsComparison(VideoFormat format1, VideoFormat format2)
        {
            // Codec order is Uncompressed, then H264, H263_plus and H263; any other codec types
            // tie here and fall through to the resolution checks.
            if (format1.CodecType != format2.CodecType)
            {
                if (format1.CodecType == VideoType.Uncompressed)
                {
                    return -1;
                }
                if (format2.CodecType == VideoType.Uncompressed)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H264)
                {
                    return -1;
                }
                if (format2.CodecType == VideoType.H264)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H263_plus)
                {
                    return -1;
                }
                if (format2.CodecType == VideoType.H263_plus)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H263)
                {
                    return -1;
                }
                if (format2.CodecType == VideoType.H263)
                {
                    return 1;
                }
            }

            // A format without a resolution comes first because it accepts the source resolution
            // as it is.
            if (format1.Resolution == null && format2.Resolution != null)
            {
                return -1;
            }
            if (format2.Resolution == null && format1.Resolution != null)
            {
                return 1;
            }

            if (format1.Resolution != null && format2.Resolution != null)
            {
                // A resolution with the same aspect ratio as the source comes before one that
                // would need a change of ratio.
                if (sourceFormat!.Resolution.Ratio == format1.Resolution.Ratio && sourceFormat.Resolution.Ratio != format2.Resolution.Ratio)
                {
                    return -1;
                }
                if (sourceFormat.Resolution.Ratio == format2.Resolution.Ratio && sourceFormat.Resolution.Ratio != format1.Resolution.Ratio)
                {
                    return 1;
                }

                var closestResolution = sourceFormat.Resolution.GetClosest(format1.Resolution, format2.Resolution);
                if (closestResolution == format1.Resolution && closestResolution != format2.Resolution)
                {
                    return -1;
                }
                if (closestResolution == format2.Resolution && closestResolution != format1.Resolution)
                {
                    return 1;
                }
            }

            // Zero framerate means no limit and comes first; otherwise the rate nearest the source
            // wins.
            if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0)
            {
                return -1;
            }
            if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0)
            {
                return 1;
            }

            if (Math.Abs(sourceFormat!.MaxFramerate - format1.MaxFramerate) < Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate))
            {
                return -1;
            }
            if (Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) > Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate))
            {
                return 1;
            }

            // These checks repeat the ones above with the same result, so they never return.
            if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0)
            {
                return -1;
            }
            if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0)
            {
                return 1;
            }

            // Zero bitrate means no limit and comes first; after that the higher bitrate ranks
            // first.
            if (format1.MaxBitrate == 0 && format2.MaxBitrate != 0)
            {
                return -1;
            }
            if (format2.MaxBitrate == 0 && format1.MaxBitrate != 0)
            {
                return 1;
            }
            if (format1.MaxBitrate > format2.MaxBitrate)
            {
                return -1;
            }
            if (format1.MaxBitrate < format2.MaxBitrate)
            {
                return 1;
            }

            return 0;
        }

        private readonly IEnumerable<IVideoReceiver> videoReceivers; //the receivers HEAD is created for
        private VideoFormat? sourceFormat; //format in which the video stream will be sent to each receiver
        private ILog logger; //logger for VideoFormatSelector
    }
}

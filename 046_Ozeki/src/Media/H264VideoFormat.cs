/*
 * Describes an H.264 video format by profile, level and quality on top of the base video format,
 * and derives candidate formats from a table of per-level limits. GetSupportedVideoFormats picks
 * the highest table level not above the requested one and fills any zero bitrate, frame size or
 * decoding speed from it. It then emits one format per listed resolution whose macroblock count
 * fits, with the frame rate derived from the decoding speed. GetLevelForResolution walks the same
 * table in ascending order through IsResolutionValidInLevel. Supports, Modify, GetHashCode and
 * ToString extend the base behaviour with profile, level and quality.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Media {
    public class H264VideoFormat : VideoFormat {
        /// <summary>
        /// gets the profile property of the format.
        /// </summary>
        public H264Profile Profile { get; private set; }
       
        /// <summary>
        /// gets the level property of the format.
        /// </summary>
        public int Level { get; private set; }
        public VideoQuality Quality { get; private set; }

        /// <summary>
        /// Ceates a new instance
        /// </summary>
        public H264VideoFormat(H264Profile profile, int level, double maxFramerate, int maxBitrate, VideoQuality quality, OzResolution res) : base(VideoType.H264, maxFramerate, res, maxBitrate) {
            Profile = profile;
            Level = level;
            Quality = quality;
        }

        #region static functions

        #region Level maximums
        /// <summary>
        /// Each row holds the level, decoding speed in macroblocks/s, frame size in macroblocks and
        /// baseline bitrate in Kbps. Rows are in ascending level order, which GetLevelForResolution
        /// relies on to return the lowest fitting level.
        /// </summary>
        static List<H264LevelProps> levelProps =
           new List<H264LevelProps>()
                {
                    new H264LevelProps(10,1485,99,64),
                    new H264LevelProps(11,3000,396,192),
                    new H264LevelProps(12,6000,396,384),
                    new H264LevelProps(13,11800,396,768),
                    new H264LevelProps(20,11800,396,2000),
                    new H264LevelProps(21,19800,792,4000),
                    new H264LevelProps(22,20250,1620,4000),
                    new H264LevelProps(30,40500,1620,10000),
                    new H264LevelProps(31,108000,3600,14000),
                    new H264LevelProps(32,216000,5120,20000),
                    new H264LevelProps(40,245760,8192,20000),
                    new H264LevelProps(41,245760,8192,50000),
                    new H264LevelProps(42,522240,8704,50000),
                    new H264LevelProps(50,589824,22080,135000),
                    new H264LevelProps(51,983040,36864,240000),
                    new H264LevelProps(52,2073600,36864,240000)
                };

        /// <summary>
        /// Contains all levels with maximum values.
        /// </summary>
        internal static List<H264LevelProps> H264Levels {
            get {
                return levelProps;
            }
        }
        #endregion

        /// <summary>
        /// Candidate resolutions are not sorted by size, so the formats returned by
        /// GetSupportedVideoFormats keep this listed order.
        /// </summary>
        static List<OzResolution> resolutions =
            new List<OzResolution>(){
                    new OzResolution(128,96),
                    new OzResolution(176,144),
                    new OzResolution(256,192),
                    new OzResolution(352,240),
                    new OzResolution(352,288),
                    new OzResolution(704,480),
                    new OzResolution(704,576),
                    new OzResolution(1408,1152),
                    new OzResolution(528,384),
                    new OzResolution(160,120),
                    new OzResolution(320,240),
                    new OzResolution(640,480),
                    new OzResolution(800,600),
                    new OzResolution(1280,1024),
                    new OzResolution(1280,720),
                    new OzResolution(1920,1080),
                };
        /// <summary>
        /// Returns all supported formats based on an H264 profile, level, and xtra properties if they exist.
        /// </summary>
        public static List<VideoFormat> GetSupportedVideoFormats(H264Profile profile, int level, int maxBitrate, int maxFrameSize, int maxDecodingSpeed, VideoQuality quality) {
            // A zero in any of these three arguments means the limit is taken from the level
            // table.
            int xtraMaxBitrate = maxBitrate;
            int xtraMaxFrameSize = maxFrameSize;
            int xtraDecodingSpeed = maxDecodingSpeed;

            // Level 15 maps to row 13 here; a level below 10 matches no row, so any zero limits
            // stay zero.
            var levelprop = levelProps.Where(p => p.Level <= level).OrderByDescending(o => o.Level).FirstOrDefault();
            if (levelprop != null) {
                if (xtraMaxBitrate == 0) {
                    // Profiles up to Extended use the baseline bitrate, profiles up to High use
                    // the 1.25 factor, and higher profiles use the factor 3, each multiplied by
                    // 1000. For example, level 31 High gives 14000 * 1.25 = 17500, stored as
                    // 17500000.
                    if (profile <= H264Profile.Extended) {
                        xtraMaxBitrate = levelprop.MaxBitrateBase * 1000;
                    }
                    else if (profile <= H264Profile.High) {
                        xtraMaxBitrate = levelprop.MaxBitrateHigh * 1000;
                    }
                    else {
                        xtraMaxBitrate = levelprop.MaxBitrateHigh10 * 1000;
                    }
                }
                if (xtraMaxFrameSize == 0) {
                    xtraMaxFrameSize = levelprop.MaxFrameSize;
                }
                if (xtraDecodingSpeed == 0) {
                    xtraDecodingSpeed = levelprop.MaxDecodingSpeed;
                }
            }

            var items = new List<VideoFormat>();
            foreach (var res in resolutions) {
                // Each 16x16 macroblock covers 256 pixels, so 1280x720 gives 3600, which just fits
                // level 31; integer division truncates sizes that are not multiples of 16.
                int w16 = res.Height * res.Width / 256;
                if (w16 <= xtraMaxFrameSize) {
                    //res is not bigger than level
                    H264VideoFormat newItem = new H264VideoFormat(profile, level, xtraDecodingSpeed / ((double)w16), xtraMaxBitrate, quality, res);
                    items.Add(newItem);
                }
            }
            // This is reached, for example, when the frame size limit stays zero because the level
            // is below 10, since even 128x96 needs 48 macroblocks.
            if (items.Count == 0) {
                //add default value to support internal resolutions outside these values
                var defitem = new VideoFormat(VideoType.H264);
                items.Add(defitem);
            }
            return items;
        }
        /// <summary>
        /// Calculates if a resolution is valid for an H264Level.
        /// </summary>
        public static bool IsResolutionValidInLevel(int width, int height, H264LevelProps levelprop) {
            // Uses the same macroblock count as GetSupportedVideoFormats; 1920x1080 gives 8100,
            // which first fits level 40 (8192).
            int w16 = height * width / 256;
            if (w16 > levelprop.MaxFrameSize) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the lowest level that supports the resolution, or null if none does.
        /// </summary>
        public static H264LevelProps GetLevelForResolution(int width, int height) {
            // Returns the first row that fits, which is the lowest level because of the table
            // order; frames above 36864 macroblocks fit no row.
            foreach (var levelprop in levelProps) {
                if (IsResolutionValidInLevel(width, height, levelprop)) {
                    return levelprop;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Returns a hashcode based on Encoder, Video type, Width, Height, Fps, MaxFrameRate, Bitrate, profile, level and Quality.
        /// </summary>
        /// <returns>hashcode based on a string formatted from these values.</returns>
        public override int GetHashCode() {
            // The hash comes from these fields joined into one string, so formats that agree in
            // all of them hash equally.
            return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                CodecType,
                Width,
                Height,
                (int)Profile,
                Level,
                MaxFramerate,
                MaxBitrate,
                Quality.ToString(),
                EncoderPrototype
                ).GetHashCode();
        }
        public override string ToString() {
            return string.Format("{0} {1}x{2}@{3}FPS Bitrate {4} Profile {5} Level {6}", CodecType, Width, Height, MaxFramerate, MaxBitrate,
                Profile,Level);
        }
        /// <summary>
        /// Determines if this format is supported by the other format.
        /// </summary>
        /// <param name="format">Format that could support this format</param>
        /// <returns>True if it supports.</returns>
        public override bool Supports(VideoFormat format) {
            // When the other format is not H.264, only the base check decides the result.
            if (!base.Supports(format)) {
                return false;
            }
            var h264Format = format as H264VideoFormat;
            if (h264Format == null) {
                return true;
            }
            // A zero level or profile on the other side matches anything. Otherwise the other side
            // must reach at least this level and profile, so a level 31 format is not supported by
            // a level 30 one.
            if (h264Format.Level != 0 && h264Format.Level < Level) {
                return false;
            }
            if (h264Format.Profile != 0 && h264Format.Profile < Profile) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolution, frame rate and bitrate are replaced while profile, level, quality and
        /// encoder prototype are kept; the level is not rechecked against the new resolution.
        /// </summary>
        public override VideoFormat Modify(OzResolution resolution, double framerate, int bitrate) {
            return new H264VideoFormat(Profile,Level,framerate,bitrate,Quality,resolution) {
                EncoderPrototype = EncoderPrototype
            };
        }
    }
}

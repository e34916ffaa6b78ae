using System.Linq;

namespace Ozeki.Media {
    /// <summary>
    /// Limits for one level, stored as ten times the level number, e.g. 31 for 3.1.
    /// </summary>
    public class H264LevelProps {
        /// <summary>
        /// H.264 level.
        /// </summary>
        public int Level { get; private set; }
        /// <summary>
        /// Decoding Speed (macroblocks/s).
        /// </summary>
        public int MaxDecodingSpeed { get; private set; }
        /// <summary>
        /// Maximum Frame Size (macroblocks).
        /// </summary>
        public int MaxFrameSize { get; private set; }
        /// <summary>
        /// Maximum Bitrate for Baseline (Kbps).
        /// </summary>
        public int MaxBitrateBase { get; private set; }
        /// <summary>
        /// Calculated from MaxBitrateBase. MaxBitrateHigh = 1.25 * MaxBitrateBase
        /// </summary>
        public int MaxBitrateHigh { get; private set; }
        /// <summary>
        /// Calculated from MaxBitrateBase. MaxBitrateHigh10 = 3 * MaxBitrateBase
        /// </summary>
        public int MaxBitrateHigh10 { get; private set; }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="level">H.264 Level</param>
        /// <param name="maxDecodingSpeed">Maximum decoding speed in macroblocks/s</param>
        /// <param name="maxFrameSize">Maximum frame size in macroblocks</param>
        /// <param name="maxBitrateBase">Maximum Bitrate of baseline profile in Kbps.</param>
        public H264LevelProps(int level, int maxDecodingSpeed, int maxFrameSize, int maxBitrateBase) {
            Level = level;
            MaxDecodingSpeed = maxDecodingSpeed;
            MaxFrameSize = maxFrameSize;
            MaxBitrateBase = maxBitrateBase;
            // Truncates to int: a base of 14000 Kbps gives 17500 for High and 42000 for High10.
            MaxBitrateHigh = (int)(MaxBitrateBase * 1.25);
            MaxBitrateHigh10 = MaxBitrateBase * 3;
        }
    }
}

/*
 * Holds one decoded frame for forwarding: its video format, its raw pixel bytes and a timestamp,
 * all set only by the constructor.
 */
using Ozeki.Media;
using Ozeki;

namespace Ozeki.Media
{
    public class JPEGData
    {
        public VideoFormat Format { get; private set; }
        public byte[] Data { get; private set; }
        public uint TimeStamp { get; private set; }

        public JPEGData(VideoFormat format, byte[] value, uint timeStamp)
        {
            Format = format;
            Data = value;
            TimeStamp = timeStamp;
        }
    }
}

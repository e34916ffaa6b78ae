/*
 * Stores audio packets in block-based mdat storage and reads them back. Each write starts a new
 * block that holds the timestamp, the codec type and the raw samples. Reads must follow the same
 * order.
 */
using System;
using System.IO;

namespace Ozeki.Media
{
    internal class AudioMdatFile : MdatFile
    {
        public AudioMdatFile(Stream stream, Operation operation): base(stream, operation) {}

        internal AudioMdatFile(string path, Operation operation) : base(path, operation) {}

        /// <summary>
        /// Layout of one block: 4-byte timestamp, 4-byte codec type, then the payload. BitConverter
        /// uses the machine's byte order.
        /// </summary>
        internal void WriteAudioPacket(AudioData audioData, uint timestamp) {
            var timestampBytes = BitConverter.GetBytes(timestamp);
            var audioCodecTypeBytes = BitConverter.GetBytes((int)audioData.Format.AudioCodecType);

            WriteToNextBlock(timestampBytes);
            AppendToCurrentBlock(audioCodecTypeBytes);
            AppendToCurrentBlock(audioData.Data);
        }

        internal AudioData ReadAudioPacket() {
            // A null result for the 4-byte timestamp marks the end of the data.
            var timestampBytes = ReadFromNextBlock(4);
            if (timestampBytes == null) {
                return null; // EOF
            }

            var timestamp = BitConverter.ToUInt32(timestampBytes, 0);

            // Reads the 4 bytes after the timestamp in the same block.
            var audioCodecType = (AudioType)ReadNextInt();

            var audioData = ReadFromCurrentBlock(0);

            return new AudioData(new AudioFormat(audioCodecType), audioData, timestamp);
        }

        private int ReadNextInt()
        {
            var intBytes = ReadFromCurrentBlock(4);
            return BitConverter.ToInt32(intBytes, 0);
        }
    }
}

/*
 * Tells whether a file or stream holds WAV audio by checking that bytes 8 to 11 read "WAVE",
 * ignoring case, as in a RIFF WAVE header. Any error gives false, as does a stream too short to
 * hold those bytes.
 */
using System.IO;
using System.Text;

namespace Ozeki.PBX
{
    public static class OzSoundFormatRecognizer
    {
        public static bool IsWaveFile(string path)
        {
            bool result = false;
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    result = IsWaveFile(fs);
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Copies the whole stream into memory for the check, then resets Position to 0 so the
        /// caller reads from the start.
        /// </summary>
        public static bool IsWaveFile(Stream stream)
        {
            bool result = false;
            try
            {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                using (ms)
                {
                    ms.Seek(8, SeekOrigin.Begin);
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        byte[] buffer = new byte[4];
                        int readed = br.Read(buffer, 0, buffer.Length);
                        result = string.Compare("WAVE", Encoding.ASCII.GetString(buffer), true) == 0;
                    }
                }
            }
            catch { }
            stream.Position = 0;
            return result;
        }
    }
}

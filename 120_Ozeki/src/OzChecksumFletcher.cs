using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Fletcher-16 checksum of a text (its ASCII bytes), as four upper case hex digits: the second
    /// sum in the high byte, the first in the low byte.
    /// </summary>
    public static class OzChecksumFletcher
    {
        public static ushort GetChecksum(byte[] data)
        {
            int sum1 = 0;
            int sum2 = 0;
            foreach (byte b in data)
            {
                sum1 = (sum1 + b) % 255;
                sum2 = (sum2 + sum1) % 255;
            }
            return (ushort)((sum2 << 8) | sum1);
        }

        public static string GetChecksumHexString(string text)
        {
            return GetChecksum(Encoding.ASCII.GetBytes(text ?? string.Empty)).ToString("X4");
        }
    }
}

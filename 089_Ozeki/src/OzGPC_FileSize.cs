/*
 * Sets a label's text once, at construction, to a file's size. The size is shown either as plain
 * bytes or scaled by Format to the largest fitting unit.
 */
using System.Globalization;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A label showing the size of a file, in bytes or, when readable, in KB/MB/GB.
    /// </summary>
    public class OzGPC_FileSize : OzGPC_Label
    {
        public OzGPC_FileSize(string path, bool readable)
        {
            // Stays 0 for an empty path, a missing file, or an I/O or access error, so all of
            // these display as a zero size.
            long size = 0;
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    size = new FileInfo(path).Length;
            }
            catch (IOException) { }
            catch (System.UnauthorizedAccessException) { }
            Text = readable ? Format(size) : size.ToString(CultureInfo.InvariantCulture) + " B";
        }

        public static string Format(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = bytes;
            int unit = 0;
            // Divides by 1024 until the value drops below 1024 or reaches TB. For example, 1536
            // becomes 1.5 with unit KB.
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            // Bytes show with no decimals and larger units with at most one. For example, 1536
            // gives "1.5 KB" and 1048576 gives "1 MB".
            return (unit == 0 ? value.ToString("0", CultureInfo.InvariantCulture) : value.ToString("0.#", CultureInfo.InvariantCulture)) + " " + units[unit];
        }
    }
}

/*
 * Reads an SD card's CID from sysfs as a disk hardware ID, returning an empty string when the file
 * is missing, empty or unreadable.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzHardwareID_PIOrAndroid_SDCard : OzHardwareIDHDDBase
    {
        static string PathToSDCardID = "/sys/block/mmcblk1/device/cid";
        public override string GetHardwareIDString()
        {
            try
            {
                string line = "";
                // Falls back to mmcblk0 when mmcblk1 is missing; the path is static, so the switch
                // holds for all later calls.
                if (!File.Exists(PathToSDCardID))
                {
                    PathToSDCardID = "/sys/block/mmcblk0/device/cid";
                }
                if (!File.Exists(PathToSDCardID))
                {
                    return string.Empty;
                }
                using (FileStream fs = File.OpenRead(PathToSDCardID))
                {
                    using (StreamReader file = new StreamReader(fs))
                    {
                        // Only the first line is read; an empty file leaves the result empty.
                        if (file.Peek() > 0)
                        {
                            line = file.ReadLine();
                        }
                    }
                }
                return line;
            }
            catch (Exception)
            {
                return string.Empty;
            }            
        }
    }
}

/*
 * Derives a disk identifier from the model of /sys/block/sda and the /dev/disk/by-id/ entries. It
 * stores the result in static fields, which each construction overwrites and GetHardwareIDString
 * returns.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public class OzHardwareID_Linux_HDD : OzHardwareIDHDDBase
    {
        private static string _name;
		private static string _id;

        public OzHardwareID_Linux_HDD()
        {
            try
            {
                var path = "/sys/block/sda/device/model";
                if (File.Exists(path))
                {
                    _name = File.ReadAllLines(path)[0];
                }
                else
                {
                    _name = String.Empty;
                }
                var devs = Directory.GetFiles("/dev/disk/by-id/");
                var part_of_name = _name.Split(' ');
                // Picks the first whole-disk by-id entry containing the model's first two words
                // and splits it on underscores. With more than two parts it keeps the last one. A
                // one-word or empty model, or no match, throws, and the catch leaves the ID empty.
                var name = devs.Where(c => c.Contains(part_of_name[0]) && c.Contains(part_of_name[1]) && !c.Contains("part")).ToList()[0].Split('_');
                if (name.Count() > 2)
                {
                    _id = name[name.Count() - 1];
                }
                else
                {
                    _id = String.Empty;
                }
            }
            catch (Exception)
            {
                _id = String.Empty;
            }
        }

		public override string GetHardwareIDString() {
			return _id;
		}
    }
}

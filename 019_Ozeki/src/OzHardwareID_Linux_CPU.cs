/*
 * Reads /proc/cpuinfo once, in the static constructor, and keeps the first value of each key. Name
 * is the model name, and the hardware ID is Serial when present, else the model name. Both stay
 * null if the file is missing or lacks these keys.
 */
using System.IO;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzHardwareID_Linux_CPU : OzHardwareIDCPUBase
    {    
        private const string PathToCpuId="/proc/cpuinfo";

        private static string _modelName;
        public static string Name { get; private set; }

        static OzHardwareID_Linux_CPU()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if(File.Exists(PathToCpuId))
            {
                foreach (string s in File.ReadAllLines(PathToCpuId))
                {
                    string[] row = s.Split(':');
                    // Lines with no colon, or with more than one, are skipped.
                    if (row.Length == 2)
                    {
                        string key = row[0].Trim();
                        string value = row[1].Trim();
                        // cpuinfo repeats its keys for each processor, so the first processor's
                        // values win.
                        if(!dictionary.ContainsKey(key))
                        {
                            dictionary.Add(key, value);
                        }
                    }
                }
                if(dictionary.ContainsKey("model name"))
                {
                    Name = dictionary["model name"];
                    _modelName = dictionary["model name"];
                }
                // Serial replaces only the ID; Name keeps the model name.
                if(dictionary.ContainsKey("Serial"))
                {
                    _modelName = dictionary["Serial"];
                }
            }
        }

        public override string GetHardwareIDString() {
            return _modelName;
        }
    }
}

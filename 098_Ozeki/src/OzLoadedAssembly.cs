/*
 * One row of the loaded-assembly grid, with name, version and path columns ordered 0, 5 and 10;
 * the name also carries OzA_Order.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Loaded assembly", Plural = "Loaded assemblies")]
    public class OzLoadedAssembly : OzManagedItem
    {
        [OzA_List("Name", Label = "Name", Order = 0)]
        [OzA_Order]
        public string Name { get; set; }

        [OzA_List("Version", Label = "Version", Order = 5)]
        public string Version { get; set; }

        [OzA_List("Path", Label = "Path", Order = 10)]
        public string Path { get; set; }

        public OzLoadedAssembly()
        {


            return;
        }

        public OzLoadedAssembly(string name, string version, string path)
        {
            Name = name;
            Version = version;
            Path = path;

            return;
        }

        public override string ToString()
        {
            // For example, name "Ozeki" and version "1.2.3" give "Ozeki v1.2.3".
            return Name + " v" + Version;
        }

    }
}

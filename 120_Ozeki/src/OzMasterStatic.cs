using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A static file of the web GUI that is joined from several resources (e.g. Master.css or
    /// MasterLib.js), so a page loads one file instead of many. RegisterMasterStaticFiles builds
    /// every subclass's file once the resources are indexed and puts it into the resource cache
    /// under FileName. A part that cannot be found is logged and left out.
    /// </summary>
    public abstract class OzMasterStatic
    {
        protected abstract string FileName { get; }

        /// <summary>
        /// The resource names of the parts, in the order they are joined.
        /// </summary>
        protected abstract string[] AddFiles();

        /// <summary>
        /// Text put before each part; nothing by default.
        /// </summary>
        protected virtual string filePrefix(string fileName)
        {
            return string.Empty;
        }

        public static void RegisterMasterStaticFiles()
        {
            var types = typeof(OzMasterStatic).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(OzMasterStatic)) && !t.IsAbstract);

            foreach (Type type in types)
            {
                try
                {
                    var master = (OzMasterStatic)Activator.CreateInstance(type, true);
                    master.register();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(OzFeatureEmbeddedResources.Instance.LogSource, LogLevel.Error, "Could not build " + type.Name + ". " + ex.Message);
                }
            }
        }

        private void register()
        {
            var content = new MemoryStream();
            foreach (string part in AddFiles())
            {
                if (!OzEmbeddedResourceManager.Instance.TryGetResource(part, out OzEmbeddedResource resource))
                {
                    OzLogger.Log(OzFeatureEmbeddedResources.Instance.LogSource, LogLevel.Warning, FileName + ": part not found: " + part);
                    continue;
                }
                byte[] prefix = Encoding.UTF8.GetBytes(filePrefix(part));
                content.Write(prefix, 0, prefix.Length);
                byte[] bytes = resource.Decompress();
                content.Write(bytes, 0, bytes.Length);
                content.WriteByte((byte)'\n');
            }

            OzEmbeddedResourceManager.Instance.TryAddToCache(FileName, new OzEmbeddedResourceByte(content.ToArray(), FileName, false));
        }
    }
}

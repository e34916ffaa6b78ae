/*
 * Indexes the manifest resources of loaded assemblies under short names and serves them as
 * OzEmbeddedResource objects. It caches them on disk, in a temp folder or in memory, and also
 * loads loose files from an ordered list of resource directories. One instance comes from
 * Instance; its constructor picks the cache backend from CacheSpace, and LoadResourceCache must
 * run before lookups find anything, because it fills the index. TryGetResource splits '&' tail
 * parameters off the name, tries the cache, then the index and a suffix search, caches the
 * unmodified resource and only then applies PNG edits. OzHtmlTemplateLoader and OzTemplateCache
 * use this to load HTML templates and keep one template and model attribute per component type.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace Ozeki
{
    public class OzEmbeddedResourceManager
    {
        private delegate bool GetDelegate(string name, out OzEmbeddedResource resource);

        /// <summary>
        /// These cache delegates are static but are assigned by the _cacheSpace setter when the
        /// singleton is constructed, so every cache call dispatches to either the file methods or
        /// the memory methods.
        /// </summary>
        private static GetDelegate TryGetCacheDelegate = null;

        private delegate bool AddDelegate(string name, OzEmbeddedResource resource);

        private static AddDelegate TryAddToCacheDelegate = null;

        private delegate bool ExistsDelegate(string name);

        private static ExistsDelegate ExistsInCacheDelegate = null;

        /// <summary>
        /// Maps a lookup name to the assembly and full manifest name that hold it. Keys are short
        /// identifiers from AddResouceNameToIndex, full manifest names after a clash, or
        /// dot-prefixed names written back by the suffix search.
        /// </summary>
        private ConcurrentDictionary<string, OzEmbeddedInfo_AssemblyNameAndResourceID> ResourcesInAssemblies = null;

        public bool TryGetResource(string resourceName, out OzEmbeddedResource resource)
        {
            return TryGetResource(resourceName, out resource, true, false);
        }

        public bool TryGetResource(string resourceName, out OzEmbeddedResource resource, bool useCache)
        {
            return TryGetResource(resourceName, out resource, useCache, false);
        }

        public bool TryGetResource(string resourceName, out OzEmbeddedResource resource, bool useCache, bool allowPartial)
        {
            // Strips any tail parameters, so from here on resourceName is the base name and the
            // cache and index are never keyed with parameters.
            var buildParams = GetTailParams(ref resourceName);

            if (useCache && TryGetCache(resourceName, out var cached))
            {
                // Without tail parameters ManipulateResource hands back the cached object itself,
                // and only then is a byte resource compressed in place. Edited images are new
                // objects and are not cached.
                resource = ManipulateResource(buildParams, cached);
                if (resource == cached && resource is OzEmbeddedResourceByte rb) rb.CompressIfNotCompressed();
                return resource != null;
            }

            // An exact key match is tried first, then the suffix search, which may re-key an
            // entry; a name matched by neither gives false.
            if (!ResourcesInAssemblies.TryGetValue(resourceName, out var item))
            {
                // try to find in all assemblies
                if ((item = tryToFindResourceInAllAssemblies(resourceName)) == null)
                {
                    resource = null;
                    return false;
                }
            }

            if (item != null && item.IsPartialResource && !allowPartial)
            {
                resource = null;
                return false;
            }

            resource = GetResourceFromAssembly(item, resourceName);

            // The plain resource is cached under its base name, so requests with different tail
            // parameters start from the same bytes and their edits are redone on every call.
            if (useCache)
            {
                TryAddToCache(resourceName, resource);
            }

            // never add here the resource with tail params to the ResourceCache, use normal TryToAdd first!
            resource = ManipulateResource(buildParams, resource);
            // ManipulateImage returns null when an edit fails, which becomes false here even
            // though the resource was found.
            return resource != null;
        }

        /// <summary>
        /// Takes the first indexed manifest name ending in the dot-prefixed request, e.g. "main.js"
        /// matches "App.Web.main.js". ConcurrentDictionary has no set enumeration order, so with
        /// several matches any one may be taken. The entry then moves to the key ".main.js", so the
        /// next exact lookup of that key skips this scan.
        /// </summary>
        private OzEmbeddedInfo_AssemblyNameAndResourceID tryToFindResourceInAllAssemblies(string resourceName)
        {
            string actualName = null;
            OzEmbeddedInfo_AssemblyNameAndResourceID actualItem = null;
            // The leading dot makes a match start at a name segment: ".ain.js" does not match
            // "App.main.js".
            if (!resourceName.StartsWith(".")) resourceName = "." + resourceName;
            foreach (var pair in ResourcesInAssemblies)
            {
                if (pair.Value.Resource.EndsWith(resourceName))
                {
                    actualItem = pair.Value;
                    actualName = pair.Key;
                    break;
                }
            }

            if (actualName != null)
            {
                //update resource names
                ResourcesInAssemblies.TryRemove(actualName, out var removed);
                ResourcesInAssemblies.TryAdd(resourceName, actualItem);

                if (removed != null)
                {
                    // if the item was marked as partial resource, keep it marked as much more of this resource may be in another assembly, assume partial until we scan all the assemblies
                    if (removed.IsPartialResource) actualItem.IsPartialResource = true;
                }
            }

            return actualItem;
        }

        private bool TryGetCache(string name, out OzEmbeddedResource resource)
        {
            return TryGetCacheDelegate.Invoke(name, out resource);
        }

        public bool TryAddToCache(string name, OzEmbeddedResource resource)
        {
            return TryAddToCacheDelegate.Invoke(name, resource);
        }

        public bool ExistsInCache(string name)
        {
            return ExistsInCacheDelegate.Invoke(name);
        }

        public void SetResourceToPartial(string resourceName)
        {
            // Only a name already indexed under this exact key can be flagged; unknown names are
            // ignored.
            if (!ResourcesInAssemblies.TryGetValue(resourceName, out var item)) return;
            item.IsPartialResource = true;
        }

        /// <summary>
        /// Cache the base64 data as a resource
        /// </summary>
        public static string CacheBase64ImageDataAsResource(string imageName, string imageData)
        {
            // A name that is already cached returns at once without looking at imageData, so new
            // data under an old name is not stored. Data that is not a PNG data URI is returned
            // unchanged, so the caller can use it directly instead of a name.
            if (Instance.ExistsInCache(imageName)) return imageName;

            const string prefix = "data:image/png;base64,";

            if (!imageData.StartsWith(prefix)) return imageData;

            // The text after the 22-character prefix is trimmed and Base64-decoded; a malformed
            // payload throws a FormatException out of this method.
            OzEmbeddedResourceByte ret = new OzEmbeddedResourceByte(Convert.FromBase64String(imageData.Substring(prefix.Length).Trim()), imageName, false);
            Instance.TryAddToCache(imageName, ret);
            return imageName;
        }

        /// <summary>
        /// Where the resources go when unhandled.
        /// </summary>
        public static OzCacheSpace CacheSpace = OzCacheSpace.Disk;

        /// <summary>
        /// CacheSpace is read only once, when the constructor assigns _cacheSpace, so changing it
        /// later does not move an existing instance to another backend.
        /// </summary>
        OzCacheSpace __cacheSpace;

        OzCacheSpace _cacheSpace
        {
            get => __cacheSpace;
            set
            {
                __cacheSpace = value;

                switch (__cacheSpace)
                {
                    case OzCacheSpace.Disk:
                    case OzCacheSpace.Temp:
                        {
                            // Temp puts the cache under the system temp folder in
                            // Ozeki/ResourceCache, and Disk puts it under ZenbeNex.DataDir. Both
                            // use the same file methods. The folder is created here, so later
                            // writes need no check.
                            _cacheDirectory = __cacheSpace == OzCacheSpace.Temp
                                ? Path.Combine(Path.GetTempPath(), "Ozeki", "ResourceCache")
                                : Path.Combine(ZenbeNex.DataDir, "ResourceCache");
                            Directory.CreateDirectory(_cacheDirectory);

                            TryAddToCacheDelegate = TryAddToFileCache;
                            TryGetCacheDelegate = TryGetResoureFromFileCache;
                            ExistsInCacheDelegate = ExistsInFileCache;
                        }
                        break;

                    case OzCacheSpace.Memory:
                        {
                            TryAddToCacheDelegate = TryAddToMemoryCache;
                            TryGetCacheDelegate = TryGetResourceFromMemoryCache;
                            ExistsInCacheDelegate = ExistsInMemoryCache;
                        }
                        break;
                }
            }
        }

        private List<string> _resourceDirectories = null;

        private static string _cacheDirectory = null;

        private ConcurrentDictionary<string, OzEmbeddedResource> ResourceCacheInMemory = null;

        public string CacheTimeString { get; private set; }

        /// <summary>
        /// CacheTimeString is fixed once at construction in the RFC 1123 "r" pattern, so it
        /// reflects when this instance was built, not when any resource changed.
        /// </summary>
        void initCacheTime()
        {
            DateTime now = OzDateTime.Now;

            CacheTimeString = GetTimeString(now);
        }

        public static string GetTimeString(DateTime time)
        {
            return time.ToString("r");
        }

        /// <param name="name">Name of the resource, which should end with the extension, but can be without directory (e.g. style.css); or can be just the extension (.css)</param>
        /// <param name="bytes">File content as byte array</param>
        /// <param name="resource">Converted result</param>
        public bool ResourceFromBytes(IOzHttpListenerContext context, string name, byte[] bytes, out OzEmbeddedResource resource)
        {
            // Gives false for a null or empty name or for null bytes. Otherwise the bytes are
            // wrapped without copying in a MemoryStream and stamped with the current local time.
            resource = null;
            try
            {
                if (string.IsNullOrEmpty(name)) return false;

                if (bytes == null) return false;

                MemoryStream stream = new MemoryStream(bytes);

                // resource name should already contain the extension!
                resource = new OzEmbeddedResourceStream(name, stream) { LastWriteTime = DateTime.Now };

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Reads the whole stream into memory and keeps only the file-name part of resourceName.
        /// The gzip flag comes from the content, so resources embedded already compressed are
        /// marked as such.
        /// </summary>
        private static OzEmbeddedResourceByte GetResourceFromStream(Stream streamItem, string resourceName)
        {
            var bytes = ZenbeNex.ReadToEnd(streamItem);
            var filename = Path.GetFileName(resourceName);
            var isGzip = OzGZIP.IsGZIP(bytes);
            return new OzEmbeddedResourceByte(bytes, filename, isGzip);
        }

        /// <summary>
        /// Hands back the open manifest stream unread, so the caller owns it. Lookup follows
        /// TryGetResource but skips the cache and tail parameters.
        /// </summary>
        public bool TryGetResourceFromAssembly_ByName_AsStream(string resourceName, out Stream stream, bool allowPartial = false)
        {
            stream = null;
            if (string.IsNullOrEmpty(resourceName)) return false;


            if (!ResourcesInAssemblies.TryGetValue(resourceName, out var item))
            {
                if ((item = tryToFindResourceInAllAssemblies(resourceName)) == null) return false;
            }

            if (!allowPartial && item.IsPartialResource) return false;

            stream = GetResourceFromAssembly_ByName(item.Resource, item.Assembly);

            return true;
        }

        private static OzEmbeddedResourceByte GetResourceFromAssembly(OzEmbeddedInfo_AssemblyNameAndResourceID item, string resourceName)
        {
            return GetResourceFromStream(GetResourceFromAssembly_ByName(item.Resource, item.Assembly), resourceName);
        }

        private static Stream GetResourceFromAssembly_ByName(string name, Assembly assembly)
        {
            return assembly.GetManifestResourceStream(name);
        }

        public bool TryToSaveResourceAsFile(string resourceName, string fullFilePath, out string errorMessage)
        {
            errorMessage = "";

            if (!TryGetResourceFromAssembly_ByName_AsStream(resourceName, out Stream stream))
            {
                errorMessage = "Could not find resource " + resourceName;
                return false;
            }

            try
            {
                // Reads stream.Length bytes in one go and writes them as stored, so a gzip
                // resource is saved still compressed. Any failure here is reported through
                // errorMessage, not thrown.
                byte[] bytes = new byte[stream.Length];
                stream.ReadExactly(bytes, 0, bytes.Length);

                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(fullFilePath));

                File.WriteAllBytes(fullFilePath, bytes);
            }
            catch (Exception e)
            {
                errorMessage = "Could not save resource to '" + fullFilePath + "'. " + e.Message;
                return false;
            }

            return true;
        }

        private void initResourceDirectories()
        {
            // The order here is the search priority of GetResourceFromDirectory_SearchByName:
            // DataDir first, then the executable folder (the data parent folder on Android and
            // iOS), then its Resources subfolder.
            _resourceDirectories = new List<string>() { ZenbeNex.DataDir };
            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                _resourceDirectories.Add(Path.Combine(ZenbeNex.DataParentDir));
                _resourceDirectories.Add(Path.Combine(ZenbeNex.DataParentDir, "Resources"));
            }
            else
            {
                _resourceDirectories.Add(Path.Combine(ZenbeNex.ExeDir));
                _resourceDirectories.Add(Path.Combine(ZenbeNex.ExeDir, "Resources"));
            }
        }

        /// <summary>
        /// Locks the list itself, as the directory search does, and skips a path already present,
        /// so a path keeps its first position.
        /// </summary>
        public void AddResourceDirectory(string path)
        {
            lock (_resourceDirectories)
            {
                if (_resourceDirectories.Contains(path)) return;
                _resourceDirectories.Add(path);
            }
        }

        /// <summary>
        /// An index outside 0..Count makes List.Insert throw ArgumentOutOfRangeException.
        /// </summary>
        public void InsertResourceDirectory(int index, string path)
        {
            lock (_resourceDirectories)
            {
                if (_resourceDirectories.Contains(path)) return;
                _resourceDirectories.Insert(index, path);
            }
        }

        public bool GetResourceFromDirectory_SearchByName(string name, out OzEmbeddedResource resource)
        {
            try
            {
                // The name is first tried as given, either absolute or relative to the current
                // directory, and then under each resource directory in order; the first existing
                // file wins and any exception yields false.
                if (File.Exists(name))
                {
                    return GetResourceFromDirectory_FullFilePath(name, out resource);
                }

                lock (_resourceDirectories)
                {
                    foreach (var dir in _resourceDirectories)
                    {
                        string path = Path.Combine(dir, name);
                        if (File.Exists(path))
                        {
                            return GetResourceFromDirectory_FullFilePath(path, out resource);
                        }
                    }
                }
            }
            catch { }
            resource = null;
            return false;
        }

        public static bool GetResourceFromDirectory_FullFilePath(string path, out OzEmbeddedResource resource)
        {
            resource = null;
            try
            {
                if (string.IsNullOrEmpty(path)) return false;

                // The FileStream stays open inside the returned resource, which so owns the file
                // handle; FileShare.Read lets other readers open the file meanwhile.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                string name2 = Path.GetFileName(path);
                DateTime lastWriteTime = File.GetLastWriteTime(path);

                resource = new OzEmbeddedResourceStream(name2, fs) { LastWriteTime = lastWriteTime };

                return true;
            }
            catch { }
            return false;
        }

        private bool TryAddToFileCache(string name, OzEmbeddedResource resource)
        {
            // The write is handed to the disk background thread through RunJobSync. The method
            // returns true whatever happens, and failures are only logged.
            OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzEmbeddedResourceManager__Cache/TryAddFile", () =>
            {
                try
                {
                    // Leading dots are trimmed, so ".main.js" and "main.js" share one cache file.
                    string name2 = name.TrimStart('.');
                    string path = Path.Combine(_cacheDirectory, name2);

                    // An existing cache file is never overwritten, so it keeps its first content
                    // until it is deleted.
                    if (!File.Exists(path))
                    {
                        File.WriteAllBytes(path, resource.GetRawBytes());
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(OzFeatureEmbeddedResources.Instance.LogSource, LogLevel.Error, "Could not add resource to cache: " + name);
                }
            });

            return true;
        }

        private bool TryGetResoureFromFileCache(string name, out OzEmbeddedResource resource)
        {
            try
            {
                string name2 = name.TrimStart('.');
                string path = Path.Combine(_cacheDirectory, name2);

                if (File.Exists(path))
                {
                    byte[] bytes = null;

                    // Switched from File.ReadAllBytes to preserve file lock behavior !!!
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) //optimized byte transfer
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            fileStream.CopyTo(ms);
                            bytes = ms.ToArray();
                        }
                    }

                    // An empty file counts as a miss, like any exception below. A hit is rebuilt
                    // as a byte resource named by the file-name part of name, with the gzip flag
                    // false.
                    if (bytes == null || bytes.Length == 0)
                    {
                        resource = null;
                        return false;
                    }

                    resource = new OzEmbeddedResourceByte(bytes, Path.GetFileName(name), false);
                    return true;
                }

                resource = null;
                return false;
            }
            catch (Exception e)
            {
                resource = null;
                return false;
            }
        }

        private bool ExistsInFileCache(string name)
        {
            try
            {
                string name2 = name.TrimStart('.');
                string path = Path.Combine(_cacheDirectory, name2);

                return File.Exists(path);
            }
            catch { }
            return false;
        }

        private bool TryAddToMemoryCache(string name, OzEmbeddedResource resource)
        {
            if (string.IsNullOrEmpty(name)) return false;

            // Memory keys are given a leading dot, the reverse of the file cache, yet "main.js"
            // and ".main.js" still share one entry. The first resource stored under a key stays;
            // later adds return false without replacing it.
            if (!name.StartsWith(".")) name = "." + name;

            if (ResourceCacheInMemory.TryAdd(name, resource)) return true;
            //Already exists
            return false;
        }

        private bool TryGetResourceFromMemoryCache(string name, out OzEmbeddedResource resource)
        {
            if (!string.IsNullOrEmpty(name) && !name.StartsWith(".")) name = "." + name;
            return ResourceCacheInMemory.TryGetValue(name, out resource);
        }

        private bool ExistsInMemoryCache(string name)
        {
            if (!string.IsNullOrEmpty(name) && !name.StartsWith(".")) name = "." + name;
            return ResourceCacheInMemory.ContainsKey(name);
        }

        /// <summary>
        /// Set by the first LoadResourceCache call before loading starts, so later or concurrent
        /// calls return without loading twice.
        /// </summary>
        private bool _resourceCacheLoaded = false;

        /// <summary>
        /// Holds the FullNames of assemblies already scanned, so each assembly is indexed once.
        /// </summary>
        private List<string> cachedAssemblies;

        private Dictionary<string, string> GetTailParams(ref string name)
        {
            // Example: "icon.png&C=ff0000&W=16&H=16" leaves name as "icon.png" and returns C, W
            // and H. A name without '&' gives null with name untouched. "icon.png&" gives an empty
            // dictionary, which ManipulateResource treats like no parameters.
            if (!name.Contains("&")) return null;

            string[] parts = name.Split('&');
            if (parts.Length <= 1) return null;

            name = parts[0];

            var ret = new Dictionary<string, string>();

            for (int i = 1; i < parts.Length; i++)
            {
                string[] pi = parts[i].Split('=');
                // A part without exactly one '=' is dropped. A repeated key, as in "&W=1&W=2",
                // makes Dictionary.Add throw ArgumentException.
                if (pi.Length == 2)
                {
                    ret.Add(pi[0], pi[1]);
                }
            }

            return ret;
        }

        private OzEmbeddedResource ManipulateResource(Dictionary<string, string> buildParams, OzEmbeddedResource resource)
        {
            if (buildParams == null || buildParams.Count < 1) return resource;

            // Only names ending in "png", compared case-sensitively, are edited; other resources
            // pass through unchanged even with parameters.
            if (resource.Name.EndsWith("png"))
            {
                return ManipulateImage(buildParams, resource);
            }

            return resource;
        }

        private OzEmbeddedResource ManipulateImage(Dictionary<string, string> buildParams, OzEmbeddedResource resource)
        {
            try
            {
                // Edits run in a fixed order: colour change C, transparent colour T, overlays O,
                // then resizing by W and H. Colours are hex without the leading '#'.
                OzImg image = new OzImg(resource.Decompress());

                if (buildParams.TryGetValue("C", out var c))
                {
                    var col = OzColorTranslator.FromHtml("#" + c);
                    image.ChangeColor(col);
                }

                if (buildParams.TryGetValue("T", out var t))
                {
                    var col = OzColorTranslator.FromHtml("#" + t);
                    image.ChangeTransparent(col);
                }

                if (buildParams.TryGetValue("O", out var o))
                {
                    // O lists overlay names separated by '?', with backslashes turned into dots.
                    // Each is looked up through TryGetResource, so it may carry its own tail
                    // parameters, and then through the resource directories. An overlay that fails
                    // is skipped silently.
                    string[] os = o.Split('?');
                    foreach (string val in os)
                    {
                        try
                        {
                            var resourceName = val.Replace(@"\", ".");
                            if (TryGetResource(resourceName, out var add))
                            {
                                var imgOverlay = add.Decompress();
                                image = image.Overlay(imgOverlay);
                            }
                            else if (GetResourceFromDirectory_SearchByName(resourceName, out add))
                            {
                                var imgOverlay = add.Decompress();
                                image = image.Overlay(imgOverlay);
                            }
                        }
                        catch { }
                    }
                }

                // Resizing happens only when both W and H are present and both parse as integers.
                if (buildParams.TryGetValue("W", out var wp) && buildParams.TryGetValue("H", out var hp) && int.TryParse(wp, out int width) && int.TryParse(hp, out int height))
                {
                    image = image.Resize(width, height);
                }

                byte[] resizedBytes = image.ToByteArray();

                // The result is a new uncompressed byte resource under the original name and is
                // never cached.
                return new OzEmbeddedResourceByte(resizedBytes, resource.Name, false);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
                return null;
            }
        }

        public void LoadResourceCache(bool loadSync = true)
        {
            if (_resourceCacheLoaded) return;
            _resourceCacheLoaded = true;

            // When loadSync is false, and always on Android and iOS, loading runs on the calling
            // thread; otherwise it is queued through OzFeatureBackground as a CPU_Sync job.
            if (!loadSync || CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                LoadResourceCacheAction();
                return;
            }

            OzFeatureBackground.Instance.Run("OzEmbeddedResourceManager/LoadResourceCache", OzJobClass.CPU_Sync, LoadResourceCacheAction);
        }

        void LoadResourceCacheAction()
        {
            var assemblies = OzReflection.GetAssemblies();

            // The program's own files (the web GUI's scripts and style sheets), also where the
            // list above misses the assembly that holds this code (a program started by the starter).
            CacheResourcesFromAssembly(typeof(OzEmbeddedResourceManager).Assembly);

            foreach (var assembly in assemblies)
            {
                // Because this code's own assembly was scanned first, its resources win the short
                // keys on a clash; scanning it again here is skipped by the FullName check.
                CacheResourcesFromAssembly(assembly);
            }

            OzMasterStatic.RegisterMasterStaticFiles();
        }

        public void CacheResourcesFromAssembly(Assembly assembly)
        {
            if (cachedAssemblies.Contains(assembly.FullName)) return;
            cachedAssemblies.Add(assembly.FullName);

            var resources = assembly.GetManifestResourceNames();
            foreach (var resource in resources)
            {
                AddResouceNameToIndex(resource, assembly);
            }
        }

        private void AddResouceNameToIndex(string resourceName, Assembly assembly)
        {
            try
            {
                // Example: "App.Web.main.js" gives ext ".js", and the rest, "App.Web.main", gives
                // ".main", so the key becomes "main.js". A name with one dot such as "a.js" gives
                // "js". A name without dots gives an empty identifier and is not indexed.
                string ext = Path.GetExtension(resourceName);
                int trimLength = resourceName.Length - ext.Length;

                if (resourceName.Length < trimLength) return; // Invalid length?

                string filename = Path.GetExtension(resourceName.Substring(0, trimLength));

                string resourceIdentifier = filename + ext;

                if (string.IsNullOrEmpty(resourceIdentifier)) return; // Cannot be added to the resource manager!

                resourceIdentifier = resourceIdentifier.Substring(1);

                // On a clash of short keys the later resource is indexed under its full manifest
                // name, reachable by that name or the suffix search; if that key exists too, the
                // resource is not indexed.
                var link = new OzEmbeddedInfo_AssemblyNameAndResourceID { Assembly = assembly, Resource = resourceName };

                // Embedded html scripts and .* methods need an ID part
                if (!ResourcesInAssemblies.TryAdd(resourceIdentifier, link))
                {
                    // Assume invalid ID: e.g. RunMethod.action.gz -----> RundMethod.action, therefor use full name as ID
                    ResourcesInAssemblies.TryAdd(resourceName, link);//Will most certainly work, as if there was already the same key, there must have been no other item with the given identifier or full name
                }
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogDebug(Environment.StackTrace);
                OzLoggerAdvanced.LogException(OzFeatureEmbeddedResources.Instance.M.LogSource, e, "An error occured during embed list initialization with resource " + resourceName + ", in assembly " + assembly.FullName);
            }
        }

        public void Stop()
        {
            // Takes the same lock as CreateInstance, disposes every memory-cached resource and
            // nulls both dictionaries. Instance still returns this object, whose lookups then
            // throw NullReferenceException.
            lock (_sync)
            {
                if (ResourcesInAssemblies != null)
                {
                    ResourcesInAssemblies.Clear();
                    ResourcesInAssemblies = null;
                }

                if (ResourceCacheInMemory != null)
                {
                    foreach (var item in ResourceCacheInMemory)
                    {
                        item.Value.Dispose();
                    }
                    ResourceCacheInMemory.Clear();
                    ResourceCacheInMemory = null;
                }
            }
        }


        private static OzEmbeddedResourceManager _instance = null;

        public static OzEmbeddedResourceManager Instance
        {
            get
            {
                // The fast path reads _instance without locking; CreateInstance repeats the null
                // check under _sync, so concurrent first calls still get one instance.
                if (_instance != null) return _instance;

                return CreateInstance();
            }
        }

        private static readonly object _sync = new object();

        public static OzEmbeddedResourceManager CreateInstance()
        {
            lock (_sync)
            {
                if (_instance != null) return _instance;


                _instance = new OzEmbeddedResourceManager();

                return _instance;
            }
        }

        private OzEmbeddedResourceManager()
        {
            // The cache space is set first, which selects the delegates and creates the cache
            // folder. The index stays empty until LoadResourceCache is called.
            _cacheSpace = CacheSpace;

            ResourcesInAssemblies = new ConcurrentDictionary<string, OzEmbeddedInfo_AssemblyNameAndResourceID>();
            ResourceCacheInMemory = new ConcurrentDictionary<string, OzEmbeddedResource>();

            cachedAssemblies = new List<string>();
            _resourceCacheLoaded = false;
            initResourceDirectories();
            initCacheTime();
        }
    }

    public static class OzHtmlTemplateLoader
    {
        /// <summary>
        /// U+FEFF, the byte order mark, and U+200B, the zero-width space, are stripped from both
        /// ends of a loaded template.
        /// </summary>
        private static readonly char[] trimChars = new char[] { '\uFEFF', '\u200B' };
        public static string LoadHTMLTemplateFileFromResources(string templateName)
        {
            // Partial resources are refused, and a missing template is logged and yields an empty
            // string.
            OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream(templateName, out var stream, false);

            if (stream == null)
            {
                OzLogger.Log(OzFeatureEmbeddedResources.Instance.LogSource, LogLevel.Standard, "Could not find template: " + templateName);
                return string.Empty;
            }

            string retStr;

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);

                // Gzip content is decompressed and returned without minifying. Plain content is
                // read again from the original stream after rewinding it, which needs a seekable
                // stream, and is then minified.
                if (OzGZIP.IsGZIP(ms.ToArray()))
                {
                    retStr = OzGZIP.DecompressToString(ms.ToArray());
                }
                else
                {
                    stream.Position = 0;
                    using (var r = new StreamReader(stream))
                    {
                        retStr = r.ReadToEnd();
                        retStr = CyneTraStrings.MinifyHTML(retStr);
                    }
                }

                retStr = retStr.Trim(trimChars);
            }

            return retStr;
        }
    }

    /// <summary>
    /// Stores the parsed templates and models in memory as static members.
    /// </summary>
    public static class OzTemplateCache
    {
        //Each loaded template is cached.

        static OzTemplateCache()
        {
            _staticModels = new ConcurrentDictionary<nint, OzA_Model>();
            _templateCache = new ConcurrentDictionary<nint, OzHTMLTemplate>();
        }

        /// <summary>
        /// Both caches are keyed by the runtime type handle value, so each component type holds one
        /// template and one model attribute for the life of the process. Clear empties only the
        /// templates.
        /// </summary>
        private static ConcurrentDictionary<nint, OzHTMLTemplate> _templateCache = null;

        private static ConcurrentDictionary<nint, OzA_Model> _staticModels = null;

        public static void Clear()
        {
            _templateCache.Clear();
        }

        public static OzHTMLTemplate LoadTemplate(OzGPCBase gpc)
        {
            OzHTMLTemplate template = null;

            try
            {

                // Try typed cache for GPC
                Type t = gpc.GetType();
                // A null template from LoadTemplateForGPC is stored too, so a type whose template
                // is missing, or whose first instance was disposed, keeps yielding null without
                // another load. An exception stores nothing and returns null.
                if (!TryGet(t.TypeHandle.Value, out template))
                {
                    template = LoadTemplateForGPC(gpc);

                    _templateCache.TryAdd(t.TypeHandle.Value, template);
                }

            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Standard, "Oz component res error: " + e.Message);
            }


            return template;
        }

        public static bool TryGet(IntPtr typeHandle, out OzHTMLTemplate template)
        {
            return _templateCache.TryGetValue(typeHandle, out template);
        }

        public static OzGPC_Model GetModel(Type type)
        {
            var key = type.TypeHandle.Value;
            // The OzA_Model attribute is read once per type and _HTML is derived from it: both
            // "MyView.html" and "MyView" give "_MyView". Replace removes every ".html" in the
            // name. If the lookup yields no OzA_Model, model is null and reading Html throws.
            if (!_staticModels.TryGetValue(key, out var model))
            {
                model = OzReflection.GetCustomAttribute(type, typeof(OzA_Model)) as OzA_Model;
                if (model.Html.EndsWith(".html"))
                {
                    model._HTML = "_" + model.Html.Replace(".html", string.Empty);
                }
                else
                {
                    model._HTML = "_" + model.Html;
                }
                _staticModels.TryAdd(key, model);
            }

            // Every call creates a fresh model.Type instance whose ID is eight random characters
            // followed by _HTML.
            var ret = Activator.CreateInstance(model.Type) as OzGPC_Model;

            StringBuilder sb = new StringBuilder();
            sb.Append(CyneTraStrings.RandomString(8)).Append(model._HTML);


            ret.ID = sb.ToString();
            return ret;
        }

        public static string GetBodyTemplateFileName(Type t)
        {
            if (t == null) return string.Empty;
            // GetModel must already have stored the model for this type, or the indexer throws
            // KeyNotFoundException.
            return _staticModels[t.TypeHandle.Value].Html;
        }

        public static OzHTMLTemplate LoadTemplateForGPC(OzGPCBase gpc)
        {
            if (gpc.IsDisposed) return null;
            string templateName = GetBodyTemplateFileName(gpc.GetType());
            // Only names ending in ".html" are loaded; a missing or empty template gives null,
            // which LoadTemplate then caches.
            if (string.IsNullOrEmpty(templateName) || !templateName.EndsWith(".html")) return null;
            string t = OzHtmlTemplateLoader.LoadHTMLTemplateFileFromResources(templateName);
            if (string.IsNullOrEmpty(t)) return null;

            OzHTMLTemplate template = new OzHTMLTemplate()
            {
                BodyTemplate = t,
            };

            // extract bound keys
            template.TemplateKeys = template.GetTemplateKeys(gpc.Model, t);
            return template;
        }
    }
}

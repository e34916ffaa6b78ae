/*
 * Two lazily created singleton features connect the embedded-resource manager to the framework and
 * prepare its resources. The embedded-resources feature creates the manager at initialization and
 * points the CyneTra resource delegates at its own lookup methods. It loads the resource cache on
 * start and stops the manager on stop. The pre-cache feature queues a background CPU job at
 * initialization. That job builds each listed component type and asks the manager for the resource
 * behind every head-element source the component declares. A small holder class pairs an assembly
 * with a resource name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Ozeki
{
    [OzA_NiceTypeName("Embedded resources")]
    public class OzFeatureEmbeddedResources : OzFeature
    {
        private static readonly object _sync = new object();

        private static OzFeatureEmbeddedResources _instance;

        
        /// <summary>
        /// CreateInstance must run before the delegates are bound and before DoStart, because every
        /// lookup method here reads OzEmbeddedResourceManager.Instance.
        /// </summary>
        protected override void DoInitialize()
        {
            OzEmbeddedResourceManager.CreateInstance();
            // ResourceStreamLoader and LoadResource are both bound to a method named GetResource.
            // The compiler picks the overload whose out parameter matches each delegate: Stream
            // for one, OzEmbeddedResource for the other.
            CyneTra.ResourceStreamLoader = GetResource;
            CyneTra.LoadResource = GetResource;
            CyneTra.LoadResourceFromFile = GetResourceFromFile;
        }


        /// <summary>
        /// The found flag and the stream come straight from the manager's by-name assembly lookup,
        /// with nothing added.
        /// </summary>
        public bool GetResource(string resourceName, out Stream stream)
        {
            return OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream(resourceName, out stream);
        }


        public bool GetResource(string resourceName, out OzEmbeddedResource resource)
        {
            return OzEmbeddedResourceManager.Instance.TryGetResource(resourceName, out resource);
        }


        /// <summary>
        /// Searches a directory by name instead of the assemblies, through the same manager
        /// instance.
        /// </summary>
        public bool GetResourceFromFile(string resourceName, out OzEmbeddedResource resource)
        {
            return OzEmbeddedResourceManager.Instance.GetResourceFromDirectory_SearchByName(resourceName, out resource);
        }


        protected override void DoStart()
        {
            // Loading the cache waits until start, after DoInitialize has created the manager.
            OzEmbeddedResourceManager.Instance.LoadResourceCache(true);
        }


        protected override void DoStop()
        {
            OzEmbeddedResourceManager.Instance.Stop();

            base.DoStop();
        }


        public static OzFeatureEmbeddedResources Instance
        {
            get
            {
                // Double-checked locking: the unlocked check is the fast path, and the second
                // check inside the lock makes sure racing first callers create only one instance.
                if (_instance != null)
                {
                    return _instance;
                }
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    _instance = new OzFeatureEmbeddedResources();
                    return _instance;
                }
            }
        }


        /// <summary>
        /// Private, so Instance is the only way to obtain the feature.
        /// </summary>
        private OzFeatureEmbeddedResources()
        {
        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureLogging.Instance, OzFeatureBackground.Instance };
        }
    }



    [OzA_NiceTypeName("PreCache")]
    public class OzFeaturePreCache : OzFeature
    {
        private static readonly object _sync = new object();

        private static OzFeaturePreCache _instance;

        /// <summary>
        /// Filled by the constructor through AddDefaultTypes and read later by the background job.
        /// </summary>
        Type[] _types;

        protected override void DoInitialize()
        {
            // The caching runs as an asynchronous background job, so initialization does not wait
            // for every component to be built.
            OzFeatureBackground.Instance.Run("OzFeature_PreCache/DoInitialize", OzJobClass.CPU_Async, cacheTypes);
        }


        void cacheTypes()
        {
            CacheTypes(_types);
        }


        /// <summary>
        /// Each type is created through its parameterless constructor, and types that are not OzGPC
        /// are skipped. Any exception for one type is swallowed and the loop moves on to the next
        /// type. The lookup's found flag and resource are discarded; only the lookup itself matters
        /// here.
        /// </summary>
        public void CacheTypes(Type[] types)
        {
            foreach (Type type in types)
            {
                try
                {
                    OzGPC item = Activator.CreateInstance(type) as OzGPC;
                    if (item == null)
                    {
                        continue;
                    }

                    List<OzHtmlHead> headElements = item.GetHeadElements();
                    OzEmbeddedResource embeddedRes = null;
                    foreach (OzHtmlHead htmlHead in headElements)
                    {
                        string source = htmlHead.Source;
                        // Head sources are paths, while resource names use dots. For example,
                        // "js/menu.js" becomes "js.menu.js" before the lookup.
                        source = source.Replace("/", ".");
                        OzEmbeddedResourceManager.Instance.TryGetResource(source, out embeddedRes);
                    }
                    item.Dispose();
                    item = null;
                }
                catch { }
            }
        }


        /// <summary>
        /// Nine component types whose head resources are requested when the background job runs.
        /// </summary>
        private void AddDefaultTypes()
        {
            _types = new Type[]
            {
                typeof(OzGPL_Default),
                typeof(OzGPC_List),
                typeof(OzGPC_Image),
                typeof(OzGPC_Button),
                typeof(OzGPC_GridPaging),
                typeof(OzGPC_GroupBox),
                typeof(OzGPC_TabControl),
                typeof(OzGPC_GForm),
                typeof(OzGPC_TextArea)
            };
        }


        public static OzFeaturePreCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeaturePreCache();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzFeaturePreCache()
        {
            AddDefaultTypes();
        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureBackground.Instance };
        }
    }



    /// <summary>
    /// Pairs an assembly with one of its resource names. ToString returns Resource, so it throws a
    /// NullReferenceException when Resource is null.
    /// </summary>
    public class OzEmbeddedInfo_AssemblyNameAndResourceID
    {
        public Assembly Assembly;
        public string Resource;
        public bool IsPartialResource;
        public override string ToString()
        {
            return Resource.ToString();
        }
    }
}

/*
 * Registers the networking feature's factory procedures with the TCP client, port resource and
 * client managers when the feature initializes, and exposes the feature as a lazily created shared
 * instance. DoInitialize has to run before those managers ask their factories for objects, or the
 * factories keep whatever procedure they held before. The feature adds no sitemap nodes, registers
 * no types and depends on no other feature.
 */
using System.Collections.Generic;
using Ozeki.Libs.Xrm;
using Ozeki;
using Ozeki.Libs.Bouncy;

namespace Ozeki
{
    [OzA_NiceTypeName("Networking")]
    public class OzFeatureNet : OzFeature
    {
        private static readonly object _sync = new object();

        private static OzFeatureNet _instance;

        protected override void DoInitialize()
        {
            OzTCPClient_ManagerFactory.CreateManagerProcedure = CreateTCPClientManager;
            OzPortResourceManagerFactory.CreateManagerProcedure = CreatePortResourceManager;
            // The method group binds to whichever createConnectionList overload matches the
            // delegate type of CreateConnectionListContainer; the parameterless overload returns a
            // new OzItemManager on each call.
            OzClientManager.CreateConnectionListContainer = createConnectionList;
        }

        public static OzP_TCPClient_Manager CreateTCPClientManager()
        {
            return null; //use default if possible. if null, this method is external (user) implementation
        }

        public static OzPortResourceManager CreatePortResourceManager()
        {
            return OzPortResourceManager.Instance;
        }

        public static ICollection<OzP> createConnectionList()
        {
            return new OzItemManager<OzP>();
        }

        public static void createConnectionList(ICollection<OzP> connections)
        {
            (connections as OzItemManager<OzP>).Dispose();
        }

        protected override void DoAddSitemapNodes()
        {
        }

        protected override void DoRegisterTypes()
        {
            
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { };
        }

        public static OzFeatureNet Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureNet();
                        }
                    }
                }

                return _instance;
            }
        }

        protected OzFeatureNet() { }
    }
}

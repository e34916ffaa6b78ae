/*
 * Keeps the PBX's outside lines in step with the connection manager. Every connection that is a
 * VoIP provider is registered with OzVoipProviderService, and every SIP trunk is registered with
 * OzSipTrunkService. After Start, add, delete and update events from the connection manager drive
 * the same register and unregister calls. An update is handled as a delete followed by an add, so
 * the line is rebuilt from its new configuration. A connection implementing both interfaces is
 * handled by both services.
 */
using System.Linq;
using Ozeki;
using Ozeki.VoIP;
using Ozeki.Network;


namespace Ozeki.PBX
{
    public class OzOutsideLineRegistrator
    {
        #region Singleton

        private static OzOutsideLineRegistrator _instance;
        private static readonly object _sync = new object();

        public static OzOutsideLineRegistrator Instance
        {
            get
            {
                // This is double-checked locking: the outer test skips the lock once the instance
                // exists, and the inner test stops two racing threads from each constructing one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzOutsideLineRegistrator();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzOutsideLineRegistrator()
        {
        }

        #endregion

        /// <summary>
        /// Loads and registers already exisitng connection library entries. It has to run once, before any new connection entry
        /// were made. I.E: Before subscribing to its events.
        /// </summary>
        public void Start()
        {
            addPhoneLines();
            addSipTrunks();
            subscribreConnectionManagerEvents();
        }

        /// <summary>
        /// Unloads and unregisters already exisitng connection library entries. It has to be run after unsubscribing from all
        /// of its events if we plan on restarting the registrator (just for good measure)
        /// </summary>
        public void Stop()
        {
            unSubscribreConnectionManagerEvents();
            removePhoneLines();
            removeSipTrunks();
        }

        #region VoIP Providers

        private void addPhoneLines()
        {
            // Query runs the type filter over the current connections, so only IOzPbxVoipProvider
            // items are visited and the cast below cannot yield null.
            var entries = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxVoipProvider).Query();

            foreach (var connection in entries)
            {
                var prov = connection as IOzPbxVoipProvider;

                registerVoipProvider(prov);
            }
        }

        private void removePhoneLines()
        {
            var entries = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxVoipProvider).Query();

            foreach (var connection in entries)
            {
                var prov = connection as IOzPbxVoipProvider;

                unregisterVoipProvider(prov);
            }
        }

        #endregion

        private void registerVoipProvider(IOzPbxVoipProvider prov)
        {
            // A true result only means the request was accepted. The service logs the VoIP
            // provider's success message later, once the line reports a registered state.
            var result = OzVoipProviderService.Instance.RegisterVoipProvider(prov);

            if (result)
                OzLogger.Log(prov.LogSource, LogLevel.Info, $"VoIP provider registration requested...");
            else
                OzLogger.Log(prov.LogSource, LogLevel.Error, "Failed to registrate VoIP provider!");
        }

        private void unregisterVoipProvider(IOzPbxVoipProvider prov)
        {
            // The service call's result is ignored; any exception is logged inside the service.
            OzVoipProviderService.Instance.UnregisterVoipProvider(prov);
        }

        #region SIP Trunk

        private void addSipTrunks()
        {
            var entries = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxSipTrunk).Query();

            foreach (var connection in entries)
            {
                var line = connection as IOzPbxSipTrunk;
                registerSipTrunk(line);
            }
        }

        private void removeSipTrunks()
        {
            var entries = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxSipTrunk).Query();

            foreach (var connection in entries)
            {
                var line = connection as IOzPbxSipTrunk;
                unregisterSipTrunk(line);
            }
        }

        private void registerSipTrunk(IOzPbxSipTrunk prov)
        {
            // Unlike a VoIP provider, a trunk is added to the extension container during this
            // call, so success is reported at once.
            var result = OzSipTrunkService.Instance.RegisterSipTrunk(prov);

            if (result)
                OzLogger.Log(prov.LogSource, LogLevel.Info, $"SIP trunk registration successful!");
            else
                OzLogger.Log(prov.LogSource, LogLevel.Error, $"Failed to registrate SIP trunk!");
        }

        private void unregisterSipTrunk(IOzPbxSipTrunk prov)
        {
            OzSipTrunkService.Instance.UnregisterSipTrunk(prov);
        }

        #endregion

        private void subscribreConnectionManagerEvents()
        {
            // The handlers are attached to the singleton connection manager. Each one must be
            // removed with the same method in unSubscribreConnectionManagerEvents, or the
            // registrator keeps receiving events after Stop.
            OzConnectionManager.Instance.OnItemsLoaded += ConnectionManager_OnItemLoaded;
            OzConnectionManager.Instance.OnItemAdded += ConnectionManager_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted += ConnectionManager_OnItemDeleted;
            OzConnectionManager.Instance.OnItemUpdated += ConnectionManager_OnItemUpdated;
        }

        private void unSubscribreConnectionManagerEvents()
        {
            OzConnectionManager.Instance.OnItemsLoaded -= ConnectionManager_OnItemLoaded;
            OzConnectionManager.Instance.OnItemAdded -= ConnectionManager_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted -= ConnectionManager_OnItemDeleted;
            OzConnectionManager.Instance.OnItemUpdated -= ConnectionManager_OnItemUpdated;
        }

        private void ConnectionManager_OnItemLoaded(object sender, OzEventArgs<IEnumerable<OzC>> e)
        {
            foreach (var item in e.Item)
            {
            }
        }

        private void ConnectionManager_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            var item = e.Item;

            // Both checks run independently, so a connection implementing both interfaces is
            // registered as a provider and also as a trunk.
            if (item is IOzPbxVoipProvider)
                this.registerVoipProvider(item as IOzPbxVoipProvider);

            if (item is IOzPbxSipTrunk)
                this.registerSipTrunk(item as IOzPbxSipTrunk);
        }

        private void ConnectionManager_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            var item = e.Item;

            // The services find the line to remove through the item's current outside-line
            // configuration and its line ID, so the deleted item must still return that
            // configuration.
            if (item is IOzPbxVoipProvider)
                this.unregisterVoipProvider(item as IOzPbxVoipProvider);

            if (item is IOzPbxSipTrunk)
                this.unregisterSipTrunk(item as IOzPbxSipTrunk);
        }

        private void ConnectionManager_OnItemUpdated(object sender, OzEventArgs<OzC> e)
        {
            // Removing first means the unregister step, which finds the line by its line ID, acts
            // on the old line rather than on the one just created.
            ConnectionManager_OnItemDeleted(sender, e);
            ConnectionManager_OnItemAdded(sender, e);
        }
    }
}

/*
 * Base class for platform-specific plug-and-play watchers. A derived class detects device arrivals
 * and removals and calls the protected connect or disconnect method with a device type. That
 * method selects the matching public event and passes it, with the moniker and the Connected or
 * Disconnected state, to Raise. One process-wide watcher is kept in a static slot that callers
 * fill with SetInstance and read through Instance.
 */
using System;

namespace Ozeki
{
    public abstract class OzPnPDeviceWatcher_Wrapper
    {
        // The GUID of the image (video input) device type
        protected const string ImageDeviceGUID = "{6bdd1fc6-810f-11d0-bec7-08002be2092f}";

        // The GUID of the audio input devices
        protected const string AudioDeviceGUID = "{c166523c-fe0c-4a94-a586-f1a80cfbbf3e}";

        // The GUID of the network adapter devices
        protected const string NetworkAdapterGUID = "{4d36e972-e325-11ce-bfc1-08002be10318}";

        public event EventHandler<OzPnPArgs> OnCameraChanged;
        public event EventHandler<OzPnPArgs> OnMicrophoneChanged;
        public event EventHandler<OzPnPArgs> OnNetworkAdapterChanged;


        /// <summary>
        /// The handler is copied to a local before the null test, so the check and the call use the
        /// same delegate even if subscribers change meanwhile. Nothing is raised when no one has
        /// subscribed or the device type has no event.
        /// </summary>
        protected void CallOnPnpDeviceConnected(string moniker, OzPnPDeviceType eventType)
        {
            EventHandler<OzPnPArgs> handler = Gethandler(eventType);

            if (handler != null)
            {
                handler.Raise(this, new OzPnPArgs(moniker, OzPnPDeviceWatcherState.Connected));
            }
        }

        protected void CallOnPnPDeviceDisconnected(string moniker, OzPnPDeviceType eventType)
        {

            EventHandler<OzPnPArgs> handler = Gethandler(eventType);

            if (handler != null)
            {
                handler.Raise(this, new OzPnPArgs(moniker, OzPnPDeviceWatcherState.Disconnected));
            }
        }

        /// <summary>
        /// Maps each device type to its event's current delegate; types without a case return null,
        /// so their notifications are dropped.
        /// </summary>
        private EventHandler<OzPnPArgs> Gethandler(OzPnPDeviceType eventType)
        {
            switch (eventType)
            {
                case OzPnPDeviceType.Camera:
                    {
                        return OnCameraChanged;
                    }
                case OzPnPDeviceType.Microphone:
                    {
                        return OnMicrophoneChanged;
                    }
                case OzPnPDeviceType.NetworkAdapter:
                    {
                        return OnNetworkAdapterChanged;
                    }
            }

            return null;
        }

        /// <summary>
        /// Stays null until SetInstance is called, so Instance can return null. Setting a new
        /// watcher replaces the old reference without calling Stop on it.
        /// </summary>
        private static OzPnPDeviceWatcher_Wrapper _instance = null;

        /// <summary>
        /// Returns with the static wrapper or instance.
        /// </summary>
        public static OzPnPDeviceWatcher_Wrapper Instance
        {
            get
            {
                return _instance;
            }
        }

        public static void SetInstance(OzPnPDeviceWatcher_Wrapper instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Each derived watcher defines how it stops watching for device changes.
        /// </summary>
        public abstract void Stop();
    }

}

/*
 * Event arguments pairing a device ID with a watcher state, both fixed at construction.
 */
using System;

namespace Ozeki
{
    public class OzPnPArgs : EventArgs
    {
        public String ID { get; private set; }
        public OzPnPDeviceWatcherState State { get; private set; }

        public OzPnPArgs(String id, OzPnPDeviceWatcherState state)
        {
            ID = id;
            State = state;
        }
    }
}

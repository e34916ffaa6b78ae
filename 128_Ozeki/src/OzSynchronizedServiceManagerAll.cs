/*
 * Singleton service manager that keeps services when an entry is deleted. It lists display names
 * containing "ozeki" in any case first, and each group in alphabetical order by display name.
 */
using System;
using System.Linq;

namespace Ozeki
{
    internal class OzSynchronizedServiceManagerAll : DormeTorManagerBase
    {
        private static OzSynchronizedServiceManagerAll _instanceWindowsServices;
        private static readonly object _syncWindowsServices = new object();

        protected override bool UninstallServiceOnDelete()
        {
            // Returning false here means deleting an entry leaves the service installed.
            return false;
        }

        public static OzSynchronizedServiceManagerAll Instance
        {
            get
            {
                if (_instanceWindowsServices == null)
                {
                    lock (_syncWindowsServices)
                    {
                        if (_instanceWindowsServices == null)
                        {
                            _instanceWindowsServices = new OzSynchronizedServiceManagerAll();
                            // Default values are initialized once, under the lock, when the
                            // instance is first created.
                            _instanceWindowsServices.InitDefaultValues(false);
                        }
                    }
                }

                return _instanceWindowsServices;
            }
        }

        public override OzQuery<DormeTorWithStartStop> Select()
        {
            // Descending order on a bool puts true first, so "Ozeki Core" sorts before "Apache".
            return base.Select().OrderByDescending(x => x.DisplayName.ToLowerInvariant().Contains("ozeki")).ThenBy(x => x.DisplayName);
        }

        public OzSynchronizedServiceManagerAll()
        {
        }
    }
}

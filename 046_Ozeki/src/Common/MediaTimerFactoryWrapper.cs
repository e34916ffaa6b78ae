/*
 * Supplies the IMediaTimer used by the media scheduling code through a lazily created process-wide
 * instance. On first access it looks for a type derived from this class across the loaded
 * assemblies and instantiates the first one found, so a derived factory can override Create;
 * otherwise, or if that constructor throws, the base class is used and hands out
 * ManagedMediaTimer.
 */
using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Media timer factory
    /// </summary>
    public class MediaTimerFactoryWrapper
    {
        private static MediaTimerFactoryWrapper _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Media timer factory singleton instance
        /// </summary>
        public static MediaTimerFactoryWrapper Instance
        {
            get
            {
                // The lock is taken only while no instance exists, and the check is repeated
                // inside it so the search runs once.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = FindMediaTimerFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        private static MediaTimerFactoryWrapper FindMediaTimerFactory()
        {

            Type[] types = OzReflection.FindDerivedTypesInAllAssemblies(typeof(MediaTimerFactoryWrapper), true);
            if (types.Length > 0)
            {
                try
                {
                    return Activator.CreateInstance(types[0]) as MediaTimerFactoryWrapper;
                }
                catch { }
            }
            return new MediaTimerFactoryWrapper();
        }

        /// <summary>
        /// Creates a media timer (20 ms)
        /// </summary>
        /// <returns>Timer</returns>
        public virtual IMediaTimer Create()
        {
            // Returns a new timer on each call; WorkLeader sets its Period after creation.
            return new ManagedMediaTimer();
        }
    }
}

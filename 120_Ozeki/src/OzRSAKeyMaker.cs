/*
 * Keeps one process-wide RSA key generator with an optional cache of pre-made key pairs. The first
 * access to Instance creates the object and starts a named thread module. Start picks a cache size
 * by platform and, if it is above zero, queues MakeCert jobs that fill keyStore one key per job.
 * PopKeys hands out the oldest cached key and queues a refill, or creates a new OzRSAKeys when the
 * cache is empty or its size is zero. With both constants at zero as shown, every PopKeys call
 * builds a fresh key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Singleton class for handling RSA key generation.
    /// </summary>
    public class OzRSAKeyMaker: IDisposable
    {
        /// <summary>
        /// Target cache sizes per platform; a value of zero turns caching off there.
        /// </summary>
        private const int CachedCertCount_RaspberryPi = 0;
        private const int CachedCertCount_Windows = 0;

        private bool _stopRequested = false;
        private bool _started = false;

        /// <summary>
        /// Set only in Start. Until Start runs it keeps its default of zero, so PopKeys generates
        /// keys directly.
        /// </summary>
        private int cachedCertCount;
        /// <summary>
        /// Guarded by locking on the list itself and used oldest first: PopKeys takes index 0 and
        /// MakeCert appends.
        /// </summary>
        List<OzRSAKeys> keyStore;
        private System.Threading.ManualResetEvent keyAvailable;

        private OzThreadModule _keygenThread;

        private static OzRSAKeyMaker _instance;

        private static object _sync = new object();

        /// <summary>
        /// Gets the single instance of the key maker.
        /// </summary>
        public static OzRSAKeyMaker Instance
        {
            // Double-checked locking, so a single instance is created even when several threads
            // reach this first.
            get
            {
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzRSAKeyMaker();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The generator thread starts here at construction, independent of whether Start is ever
        /// called.
        /// </summary>
        private OzRSAKeyMaker()
        {
            keyStore = new List<OzRSAKeys>();
            keyAvailable = new ManualResetEvent(false);
            _keygenThread = new OzThreadModule("RSA Key generator");
            _keygenThread.Start(ThreadPriority.Normal);
        }

        /// <summary>
        /// Kills the key generator thread of the instance.
        /// </summary>
        public static void Destruct()
        {
            if (_instance == null) return;

            // Only the thread is killed and its field cleared; _instance itself is kept.
            _instance._keygenThread.Kill(0, true);
            _instance._keygenThread = null;
        }

        /// <summary>
        /// Starts the thread for caching the RSA certificates. Starting multiple times will not result in unintended behavior.
        /// </summary>
        public void Start()
        {
            // _started is checked before and inside the lock, so repeated or concurrent Start
            // calls configure the cache once.
            _stopRequested = false;
            if (_started) return;

            lock (this)
            {
                if (_started) return;

                _started = true;

                // The Pi is tested before the Windows or Linux branch so its own count applies;
                // any other platform gets zero.
                if (CyneTraWindows.IsRunningOnPi())
                {
                    cachedCertCount = CachedCertCount_RaspberryPi;

                    // Precache key
                    if (cachedCertCount > 0) makeCertInThread();
                }
                else if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnLinux())
                {
                    cachedCertCount = CachedCertCount_Windows;

                    if (cachedCertCount > 0) makeCertInThread();
                }
                else
                {
                    cachedCertCount = 0;
                }
            }
        }

        /// <summary>
        /// Stops the thread.
        /// </summary>
        public void Stop()
        {
            _stopRequested = true;
            if (!_started) return;

            lock (this)
            {
                if (!_started) return;
                _started = false;

                // Signals keyAvailable so that anything waiting on it is released when stopping.
                keyAvailable.Set();
            }
        }

        /// <summary>
        /// Gets a cached RSA key.
        /// </summary>
        /// <returns>RSA key.</returns>
        public OzRSAKeys PopKeys(string source)
        {
            OzLogger.Log(OzFeatureEncryption.Instance.M.LogSource, LogLevel.Debug, "RSA key requested (2048bit) by " + source);

            // When caching is off, the lock and the store are skipped entirely.
            if (cachedCertCount == 0) return new OzRSAKeys();

            lock (keyStore)
            {
                if (keyStore.Count > 0)
                {
                    OzRSAKeys k = keyStore[0];
                    keyStore.RemoveAt(0);
                    // Each key taken queues exactly one refill job.
                    makeCertInThread();
                    return k;
                }
            }
            return new OzRSAKeys();
        }

        private void MakeCert()
        {


            // The count is checked under the lock, but the key is generated outside it, so PopKeys
            // is not blocked while a key is being made.
            lock (keyStore)
            {
                if (keyStore.Count >= cachedCertCount)
                {
                    return;
                }
            }

            OzLogger.Log(OzFeatureEncryption.Instance.M.LogSource, LogLevel.Debug, "Generating RSA key (2048bit)");
            OzRSAKeys rsaKey = new OzRSAKeys();
            lock (keyStore)
            {
                keyStore.Add(rsaKey);
                // Another job is chained while the store is below target. Example with a target of
                // 3: a pop leaves 2, the refill adds one to make 3, and since 3 is not below 3 the
                // chain stops.
                if (keyStore.Count < cachedCertCount) makeCertInThread();
            }

        }

        private void makeCertInThread()
        {
            // Hands MakeCert to the generator thread module as a named job.
            _keygenThread.RunJobSync("OzRSAKeyMaker/makeCertInThread", () =>
            {
                MakeCert();
            });
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Asks the thread to stop with RequestStop, unlike Destruct, which calls Kill.
            this._keygenThread.RequestStop();
        }
    }
}

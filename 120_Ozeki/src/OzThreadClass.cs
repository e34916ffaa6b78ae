/*
 * Named managed item that owns one OzThreadModule, creating it at construction or after
 * deserialization and stopping and disposing it on disposal. Its log source is taken from the
 * thread module.
 */
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    [System.Serializable]
    [DataContract(Name = "OzThreadClass", Namespace = "Ozeki")]
    public class OzThreadClass : OzManagedItemWithName
    {
        protected OzThreadModule MainThread;

        /// <summary>
        /// Creates the module only when none exists, so a second call keeps the first one.
        /// </summary>
        private void InitThread(string threadName)
        {
            if (MainThread == null)
            {
                MainThread = new OzThreadModule(threadName);
                M.LogSource = MainThread.M.LogSource;
            }
        }

        public OzThreadClass(string threadName)
        {
            Name = threadName;
            InitThread(threadName);
        }

        /// <summary>
        /// Rebuilds the thread module from the restored Name if no module exists after
        /// deserialization.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            InitThread(Name);
        }

        public virtual void Init()
        {
        }

        public virtual void StartMainThread()
        {
            MainThread.Start(ThreadPriority.Normal);
        }

        public virtual void StopMainThread()
        {
            MainThread.StopAndWait();
        }

        /// <summary>
        /// The null check makes repeated disposal do nothing, and the thread is stopped and waited
        /// for before its module is disposed.
        /// </summary>
        protected override void SafeDispose()
        {
            if (MainThread == null)
            {
                return;
            }

            StopMainThread();
            MainThread.Dispose();
            MainThread = null;
        }
    }
}

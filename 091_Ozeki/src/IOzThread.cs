using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This interface provides thread functionality.
    /// </summary>
    public interface IOzThread : IDisposable
    {
        /// <summary>
        /// Get the operating system thread.
        /// </summary>
        /// <returns>Returns the OS thread.</returns>
        Thread GetOSThread();

        /// <summary>
        /// Launch thread.
        /// </summary>
        void Launch();

        /// <summary>
        /// Kill thread.
        /// </summary>
        /// <param name="timeout">Timeout time in millisecs to wait for thread to stop.</param>
        /// <param name="waitForStop">Should wait for thread to stop - if it has locking call(s)</param>
        void Kill(int timeout = 0, bool waitForStop = true);

        /// <summary>
        /// Excute an action on thread.
        /// </summary>
        /// <param name="callSource">Call source of the action.</param>
        /// <param name="action">Action to be excuted.</param>
        void ExcuteOnThread(string callSource, Action action);

        /// <summary>
        /// Request the thread to stop.
        /// </summary>
        void RequestStop();

        /// <summary>
        /// Check if the thread is alive.
        /// </summary>
        /// <returns>Returns true if the thread is alive. False otherwise.</returns>
        bool IsAlive();
    }
}

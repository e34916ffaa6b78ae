/*
 * Base for components that hold a model and a shared lock object, with a disposed flag that only
 * ever goes from false to true, set through Dispose by callers or by the finalizer.
 */
using System.Text.Json.Serialization;

namespace Ozeki
{
    public class OzGPCBase : IOzDisposable
    {
        public bool IsDisposed { get; protected set; }
        public OzGPC_Model Model;

        public object SYNC = new object();

        /// <summary>
        /// Exceptions are caught and logged here because one escaping a finalizer would end the
        /// process.
        /// </summary>
        ~OzGPCBase()
        {
            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                OzLogger.Log(CyneTra.LogSourceGPC, LogLevel.ERROR, "Unhandled exception. " + e.Message + " " + e.StackTrace);
            }
        }

        public virtual void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                // Checked again under SYNC so that when threads race, only one of them sets the
                // flag.
                if (IsDisposed)
                    return;

                IsDisposed = true;
            }
        }
    }
}

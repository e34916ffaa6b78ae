using System;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// Used in F2 pattern.<br />
    /// Disposeable objects could get disposed without the user noticing it.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzDisposeable", Namespace = "Ozeki")]
    public class OzDisposeable : IDisposable
    {
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The finalizer runs Dispose on the finalizer thread; an exception is logged because an
        /// unhandled one there would end the process.
        /// </summary>
        ~OzDisposeable()
        {
            try
            {
                Dispose();
            }
            catch (Exception ex)
            {
                OzLogger.Log(CyneTra.LogSourceGPC, LogLevel.Error, "Unhandled exception. " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}

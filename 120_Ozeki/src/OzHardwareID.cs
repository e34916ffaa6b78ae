using System;

namespace Ozeki
{
    /// <summary>
    /// One hardware component: a fixed letter code plus an identifier string. The letter codes of
    /// all components, followed by short hashes of their strings, make up a machine's hardware ID.
    /// </summary>
    public abstract class OzHardwareID
    {
        public abstract OzHardwareIDLetter BetuKod { get; protected set; }

        /// <summary>
        /// Empty by default; each component type reads its own identifier.
        /// </summary>
        public virtual string GetHardwareIDString()
        {
            return String.Empty;
        }
    }
}

/*
 * Abstract hardware component: a letter code plus an ID string that is empty by default and
 * overridden by subclasses.
 */
using System;

namespace DalraVel {
    public abstract class OzHardwareID {
        public abstract OzHardwareIDLetter BetuKod { get; protected set; }

        public virtual string GetHardwareIDString() {
            return String.Empty;
        }
    }
}

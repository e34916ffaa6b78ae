/*
 * Event arguments pairing an object with the list of invalid values found for it; both are set
 * once in the constructor.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzInvalidValueArgs : System.EventArgs
    {
        public object Object { get; private set; }

        public List<OzInvalidValue> InValids { get; private set; }

        public OzInvalidValueArgs(object obj, List<OzInvalidValue> inValids)
        {
            Object = obj;
            InValids = inValids;
        }
    }
}

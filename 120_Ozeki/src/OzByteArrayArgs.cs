/*
 * Event arguments that carry a byte array, raised by OzNetworkStream writes.
 */
using System;

namespace Ozeki
{
    public class OzByteArrayArgs : EventArgs
    {
        public byte[] Bytes { get; private set; }

        public OzByteArrayArgs(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}

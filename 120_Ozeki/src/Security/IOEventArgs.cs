/*
 * Event data carrying one string in the public Hex field.
 */
using System;

namespace Ozeki.Security
{
    public class IOEventArgs : EventArgs
    {
        public string Hex;
        public IOEventArgs(string hex)
        {
            Hex = hex;
        }
    }
}

/*
 * Carries one string, the hex text of record bytes relayed between endpoints.
 */
using System;
namespace Ozeki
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

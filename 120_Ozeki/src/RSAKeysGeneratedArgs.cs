/*
 * Event arguments that carry a generated RSA key pair to listeners.
 */
using Ozeki.Crypto;

namespace Ozeki;

public class RSAKeysGeneratedArgs : EventArgs
{
    public OzRSAKeys Keys { get; set; }
    public RSAKeysGeneratedArgs(OzRSAKeys keyPair) { Keys = keyPair; }
}

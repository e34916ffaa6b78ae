/*
 * Defines one service kind, Sip, tagged with the label "_sip".
 */
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Network
{
    public enum SRVService
    {
        [OzA_NiceTypeName("_sip")]
        Sip = 0
    }
}

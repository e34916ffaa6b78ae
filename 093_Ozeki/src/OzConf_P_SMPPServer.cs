/*
 * An empty class with only a parameterless constructor.
 */
using Ozeki;

namespace Ozeki
{
    class OzConf_P_SMPPServer
    {
        public OzConf_P_SMPPServer()
        {
        }
    }
}

using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Tells from the data received so far (the segments and their text) whether a port speaks a
    /// protocol (see OzP_PortDiscovery.RegisterProtocols).
    /// </summary>
    public delegate bool PortProtocolIdentifier(List<object> pduSegments, string incomingData);
}

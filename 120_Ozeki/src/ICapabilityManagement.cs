/*
 * Lets callers test for a capability and fetch it by its Type.
 */
using System;

namespace Ozeki
{
    public interface ICapabilityManagement
    {
        bool HasCapability(Type capability);
        ICapability GetCapability(Type capability);
    }
}

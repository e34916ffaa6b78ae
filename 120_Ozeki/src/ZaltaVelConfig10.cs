/*
 * Empty subclass that gives this product's kernel configuration its own type and contract name for
 * storage.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "ZaltaVelConfig10", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Ozeki 10 config")]
    public class ZaltaVelConfig10 : OzConf_Kernel
    {
    }
}

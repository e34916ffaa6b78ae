/*
 * Empty serializable base class; OzRotationUnit and OzSpeedUnit derive from it.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzUnit", Namespace = "Ozeki")]
    [Serializable]
    public class OzUnit
    {
        
    }
}

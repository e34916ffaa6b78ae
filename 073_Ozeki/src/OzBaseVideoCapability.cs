using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Media capability contains resolution and framerate of a media device
    /// </summary>
    [DataContract(Name = "OzBaseVideoCapability", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzBaseVideoCapability
    {
        /// <summary>
        /// Derived types are collected once for serializer known types.
        /// </summary>
        static OzBaseVideoCapability()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzBaseVideoCapability));
        }

        private static Type[] _knownTypes = null;

        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        /// <summary>
        /// Constructs new instance
        /// </summary>
        public OzBaseVideoCapability() { }

        /// <summary>
        /// Resolution of the device
        /// </summary>
        [DataMember]
        public virtual OzResolution Resolution { get; protected set; }

        /// <summary>
        /// Maximum frame rate the device is able to reach with the specidied resolution
        /// </summary>
        [DataMember]
        public virtual int MaxFrameRate { get; protected set; }

        public override string ToString()
        {
            if (Resolution != null)
            {
                // Example: 640 by 480 gives "640*480"; frame rate is not shown.
                return Resolution.Width.ToString() + "*" + Resolution.Height.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Two capabilities are equal only when resolution and max frame rate both match.
        /// GetHashCode is not overridden.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OzBaseVideoCapability))
            {
                return false;
            }
            OzBaseVideoCapability o = obj as OzBaseVideoCapability;
            // object.Equals treats two null resolutions as equal.
            return this.MaxFrameRate == o.MaxFrameRate && object.Equals(this.Resolution, o.Resolution);
        }
    }
}

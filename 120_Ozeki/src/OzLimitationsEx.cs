using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Reads the limits of a license (its Limitations: short code to value, from the activation
    /// code) as limitation objects.
    /// </summary>
    public static class OzLimitationsEx
    {
        /// <summary>
        /// The limitation of the short code with the license's value (e.g. "CA" gives an
        /// OzLimitationSpeedLimitMPM); null when the license sets no such limit or no limitation
        /// type has that code.
        /// </summary>
        public static OzLimitation GetLimitation(this Dictionary<string, string> limitations, string shortCode)
        {
            string value;
            if (limitations == null || !limitations.TryGetValue(shortCode, out value))
                return null;
            foreach (Type type in OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzLimitation), true))
            {
                if (type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                var limitation = (OzLimitation)Activator.CreateInstance(type);
                if (limitation.ShortCode != shortCode)
                    continue;
                limitation.SetValue(value);
                return limitation;
            }
            return null;
        }
    }
}

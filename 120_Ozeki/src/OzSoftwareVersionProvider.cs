/*
 * Supplies the program's version descriptor by searching the loaded assemblies, once, for a
 * concrete IOzSoftwareVersion implementation, falling back to a built-in one whose descriptor is
 * an empty string. Current starts the search on first access through Lazy, and every later access
 * returns the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    internal class OzSoftwareVersionDefault : IOzSoftwareVersion
    {
        public string GetVersionDescriptor()
        {
            return string.Empty;
        }
    }

    public static class OzSoftwareVersionProvider
    {
        public static IOzSoftwareVersion Current
        {
            get
            {
                return _current.Value;
            }
        }

        private static IOzSoftwareVersion ResolveInstance()
        {
            try
            {
                Type targetInterface = typeof(IOzSoftwareVersion);
                Type defaultType = typeof(OzSoftwareVersionDefault);

                // Candidates must be concrete, other than the fallback type, and have a public
                // parameterless constructor so Activator can build them; when there are several,
                // only the first in discovery order is used.
                List<Type> candidates = OzReflection.FindDerivedTypesInAllAssemblies(targetInterface)
                    .Where(t => targetInterface.IsAssignableFrom(t) &&
                                !t.IsInterface &&
                                !t.IsAbstract &&
                                t != defaultType &&
                                t.GetConstructor(Type.EmptyTypes) != null)
                    .ToList();

                if (candidates.Count > 0)
                {
                    IOzSoftwareVersion candidate = Activator.CreateInstance(candidates[0]) as IOzSoftwareVersion;
                    if (candidate != null)
                    {
                        return candidate;
                    }
                }
            }
            catch (Exception)
            {
                // ignored, fallback below
            }

            return new OzSoftwareVersionDefault();
        }

        private static readonly Lazy<IOzSoftwareVersion> _current =
            new Lazy<IOzSoftwareVersion>(ResolveInstance);
    }
}

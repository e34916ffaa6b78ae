using System;
using System.Reflection;

namespace Ozeki.Common
{
    /// <summary>
    /// Provides functions for checking the version of SDK and client applications
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// Gets the version of SDK
        /// </summary>
        /// <returns>Version object</returns>
        public static Version GetSDKVersion()
        {
            // The executing assembly is the one holding this class, so a client application's own
            // version is never returned.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Gets the version of SDK
        /// </summary>
        /// <returns>Version string (major.minor.build)</returns>
        public static string GetSDKVersionString()
        {
            // ToString(3) throws if the assembly version has no build component.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// Gets the resource's version of SDK
        /// </summary>
        /// <returns>Version string (major.minor.build)</returns>
        public static string ResourceVersion
        {
            get
            {
                // A fixed string, independent of the assembly version.
                return "11.2.4";
            }
        }
    }
}

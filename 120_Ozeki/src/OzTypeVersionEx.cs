using System;

namespace Ozeki
{
    /// <summary>
    /// The version of the assembly a type is built in.
    /// </summary>
    public static class OzTypeVersionEx
    {
        public static Version GetVersion(this Type type)
        {
            return type.Assembly.GetName().Version ?? new Version(0, 0, 0, 0);
        }
    }
}

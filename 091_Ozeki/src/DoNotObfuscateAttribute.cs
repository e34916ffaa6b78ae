using System;

namespace Ozeki
{
    /// <summary>
    /// Keeps the name of the decorated element when an obfuscator runs.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}

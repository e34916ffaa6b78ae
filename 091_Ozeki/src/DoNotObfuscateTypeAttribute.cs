using System;

namespace Ozeki
{
    /// <summary>
    /// Keeps the name of the decorated type (not of its members) when an obfuscator runs.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}

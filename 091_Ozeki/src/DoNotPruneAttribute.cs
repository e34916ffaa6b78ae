using System;

namespace Ozeki
{
    /// <summary>
    /// Keeps the decorated element even when an optimizer finds no reference to it.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DoNotPruneAttribute : Attribute
    {
    }
}

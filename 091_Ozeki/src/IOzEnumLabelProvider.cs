using System;

namespace Ozeki
{
    /// <summary>
    /// Enum type's vale's string and icon provider for WebPage Interaction
    /// </summary>
    public interface IOzEnumLabelProvider
    {
        string GetString { get; }

        string GetIcon { get; }
    }
}

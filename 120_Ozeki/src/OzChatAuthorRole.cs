using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// The underlying type is int, so Unknown can hold -1. Zero, the default of an unset field,
    /// maps to System rather than Unknown.
    /// </summary>
    public enum OzChatAuthorRole
    {
        Unknown = -1,
        System = 0,
        User = 1,
        Assistant = 2,
        /// <summary>
        /// Documents given to the model as context.
        /// </summary>
        Documents = 3
    }

}

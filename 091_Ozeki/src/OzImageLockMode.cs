namespace Ozeki
{
    /// <summary>
    /// The image lock mode enumerator.
    /// </summary>
    public enum OzImageLockMode
    {
        /// <summary>Read access to locked image.</summary>
        ReadOnly = 1,

        /// <summary>Write access to locked image.</summary>
        WriteOnly = 2,

        /// <summary>Read and write access to locked image.</summary>
        ReadWrite = 3,

        /// <summary>This flag is unused.</summary>
        UserInputBuffer = 4
    }
}

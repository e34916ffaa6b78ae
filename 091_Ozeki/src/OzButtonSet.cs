namespace Ozeki
{
    /// <summary>
    /// Ok button set.
    /// </summary>
    public enum OzButtonSet : byte
    {
        /// <summary>Only the Ok button</summary>
        Ok,

        /// <summary>Ok and Cancel buttons</summary>
        OkCancel,
        /// <summary>No buttons</summary>
        None
    }
}

namespace Ozeki
{
    /// <summary>Object creation action.</summary>
    public enum OzCreateAction
    {
        /// <summary>Object has been loaded</summary>
        Loaded = 0,

        /// <summary>Object constructor called</summary>
        Created
    }
}

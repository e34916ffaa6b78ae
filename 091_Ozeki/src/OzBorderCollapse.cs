namespace Ozeki
{
    /// <summary>Border collapse.</summary>
    public enum OzBorderCollapse
    {
        /// <summary>Separate Collapse</summary>
        [OzA_NiceTypeName("separate")]
        Separate,

        /// <summary>Merged Collapse</summary>
        [OzA_NiceTypeName("collapse")]
        Collapse
    }
}

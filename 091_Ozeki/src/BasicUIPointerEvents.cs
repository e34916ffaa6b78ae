namespace Ozeki
{
    /// <summary>
    /// Whether the element reacts to pointer events. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUIPointerEvents
    {
        [OzA_NiceTypeName("auto")]
        Auto = 0,

        [OzA_NiceTypeName("none")]
        None = 1,

        [OzA_NiceTypeName("all")]
        All = 2,

        [OzA_NiceTypeName("initial")]
        Initial = 3,

        [OzA_NiceTypeName("inherit")]
        Inherit = 4,
    }
}

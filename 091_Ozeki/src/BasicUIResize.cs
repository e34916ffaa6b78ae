namespace Ozeki
{
    /// <summary>
    /// Whether the user can resize the element. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUIResize
    {
        [OzA_NiceTypeName("none")]
        None = 0,

        [OzA_NiceTypeName("both")]
        Both = 1,

        [OzA_NiceTypeName("horizontal")]
        Horizontal = 2,

        [OzA_NiceTypeName("vertical")]
        Vertical = 3,

        [OzA_NiceTypeName("initial")]
        Initial = 4,

        [OzA_NiceTypeName("inherit")]
        Inherit = 5,
    }
}

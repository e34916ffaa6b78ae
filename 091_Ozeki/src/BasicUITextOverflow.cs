namespace Ozeki
{
    /// <summary>
    /// How overflowing text is shown. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUITextOverflow
    {
        [OzA_NiceTypeName("clip")]
        Clip = 0,

        [OzA_NiceTypeName("ellipsis")]
        Ellipsis = 1,

        [OzA_NiceTypeName("initial")]
        Initial = 2,

        [OzA_NiceTypeName("inherit")]
        Inherit = 3,
    }
}

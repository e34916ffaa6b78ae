namespace Ozeki
{
    /// <summary>
    /// How a background image moves with the page. Each member carries its stylesheet value.
    /// </summary>
    public enum BackgroundAttachment
    {
        [OzA_NiceTypeName("scroll")]
        Scroll = 0,

        [OzA_NiceTypeName("fixed")]
        Fixed = 1,

        [OzA_NiceTypeName("local")]
        Local = 2,

        [OzA_NiceTypeName("initial")]
        Initial = 3,

        [OzA_NiceTypeName("inherit")]
        Inherit = 4,
    }
}

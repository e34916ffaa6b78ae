namespace Ozeki
{
    /// <summary>
    /// Where the background image is positioned from. Each member carries its stylesheet value.
    /// </summary>
    public enum BackgroundOrigin
    {
        [OzA_NiceTypeName("padding-box")]
        PaddingBox = 0,

        [OzA_NiceTypeName("border-box")]
        BorderBox = 1,

        [OzA_NiceTypeName("content-box")]
        ContentBox = 2,

        [OzA_NiceTypeName("initial")]
        Initial = 3,

        [OzA_NiceTypeName("inherit")]
        Inherit = 4,
    }
}

namespace Ozeki
{
    /// <summary>
    /// How far the background extends within the element. Each member carries its stylesheet value.
    /// </summary>
    public enum BackgroundClip
    {
        [OzA_NiceTypeName("border-box")]
        BorderBox = 0,

        [OzA_NiceTypeName("padding-box")]
        PaddingBox = 1,

        [OzA_NiceTypeName("content-box")]
        ContentBox = 2,

        [OzA_NiceTypeName("initial")]
        Initial = 3,

        [OzA_NiceTypeName("inherit")]
        Inherit = 4,
    }
}

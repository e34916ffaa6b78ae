namespace Ozeki
{
    /// <summary>
    /// Whether width and height include padding and border. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUIBoxSizing
    {
        [OzA_NiceTypeName("content-box")]
        ContentBox = 0,

        [OzA_NiceTypeName("border-box")]
        BorderBox = 1,

        [OzA_NiceTypeName("initial")]
        Initial = 2,

        [OzA_NiceTypeName("inherit")]
        Inherit = 3,
    }
}

namespace Ozeki
{
    /// <summary>
    /// How the content of a message part (an attachment) is carried.
    /// </summary>
    public enum OzMessageEncoding : byte
    {
        [OzA_NiceTypeName("Text")]
        Text = 0,

        [OzA_NiceTypeName("Binary")]
        Binary = 1
    }
}

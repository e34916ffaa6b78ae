namespace Ozeki
{
    /// <summary>Gradient direction.</summary>
    public enum OzGradientDirection : byte
    {
        /// <summary>Toptobottom.</summary>
        [OzA_NiceTypeName("toptobottom")]
        TopToBottom,

        /// <summary>Lefttoright.</summary>
        [OzA_NiceTypeName("lefttoright")]
        LeftToRight,

        /// <summary>Wdiagonallefttoptorightbottom.</summary>
        [OzA_NiceTypeName("wdiagonallefttoptorightbottom")]
        DiagonalLeftTopToRightBottom
    }
}

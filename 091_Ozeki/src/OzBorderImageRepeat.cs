namespace Ozeki
{
    /// <summary>Border image repeat.</summary>
    public enum OzBorderImageRepeat
    {
        /// <summary>stretch</summary>
        [OzA_NiceTypeName("stretch")]
        Stretch,

        /// <summary>repeat</summary>
        [OzA_NiceTypeName("repeat")]
        Repeat,

        /// <summary>round</summary>
        [OzA_NiceTypeName("round")]
        Round,

        /// <summary>space</summary>
        [OzA_NiceTypeName("space")]
        Space,

        /// <summary>initial</summary>
        [OzA_NiceTypeName("initial")]
        Initial,

        /// <summary>inherit</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit
    }
}

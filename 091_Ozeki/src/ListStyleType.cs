namespace Ozeki
{
    /// <summary>
    /// List style type.
    /// </summary>
    public enum ListStyleType
    {
        /// <summary>disc.</summary>
        [OzA_NiceTypeName("disc")]
        Disc = 0,

        /// <summary>armenian.</summary>
        [OzA_NiceTypeName("armenian")]
        Armenian = 1,

        /// <summary>circle.</summary>
        [OzA_NiceTypeName("circle")]
        Circle = 2,

        /// <summary>cjk-ideographic.</summary>
        [OzA_NiceTypeName("cjk-ideographic")]
        Cjk_Ideographic = 3,

        /// <summary>decimal.</summary>
        [OzA_NiceTypeName("decimal")]
        Decimal = 4,

        /// <summary>decimal-leading-zero.</summary>
        [OzA_NiceTypeName("decimal-leading-zero")]
        Decimal_Leading_Zero = 5,

        /// <summary>georgian.</summary>
        [OzA_NiceTypeName("georgian")]
        Georgian = 6,

        /// <summary>hebrew.</summary>
        [OzA_NiceTypeName("hebrew")]
        Hebrew = 7,

        /// <summary>hiragana.</summary>
        [OzA_NiceTypeName("hiragana")]
        Hiragana = 8,

        /// <summary>hiragana-iroha.</summary>
        [OzA_NiceTypeName("hiragana-iroha")]
        Hiragana_Iroha = 9,

        /// <summary>katakana.</summary>
        [OzA_NiceTypeName("katakana")]
        Katakana = 10,

        /// <summary>katakana-iroha.</summary>
        [OzA_NiceTypeName("katakana-iroha")]
        Katakana_Iroha = 11,

        /// <summary>lower-alpha.</summary>
        [OzA_NiceTypeName("lower-alpha")]
        Lower_Alpha = 12,

        /// <summary>lower-greek.</summary>
        [OzA_NiceTypeName("lower-greek")]
        Lower_Greek = 13,

        /// <summary>lower-latin.</summary>
        [OzA_NiceTypeName("lower-latin")]
        Lower_Latin = 14,

        /// <summary>lower-roman.</summary>
        [OzA_NiceTypeName("lower-roman")]
        Lower_Roman = 15,

        /// <summary>none.</summary>
        [OzA_NiceTypeName("none")]
        None = 16,

        /// <summary>square.</summary>
        [OzA_NiceTypeName("square")]
        Square = 17,

        /// <summary>upper-alpha.</summary>
        [OzA_NiceTypeName("upper-alpha")]
        Upper_Alpha = 18,

        /// <summary>upper-latin.</summary>
        [OzA_NiceTypeName("upper-latin")]
        Upper_Latin = 19,

        /// <summary>upper-roman.</summary>
        [OzA_NiceTypeName("upper-roman")]
        Upper_Roman = 20,

        /// <summary>initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial = 21,

        /// <summary>inherit.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit = 22,
    }
}

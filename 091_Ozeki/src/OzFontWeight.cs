namespace Ozeki
{
    /// <summary>Font wieght.</summary>
    public enum OzFontWeight
    {
        /// <summary>Normal.</summary>
        [OzA_NiceTypeName("normal")]
        Normal,

        /// <summary>Bold.</summary>
        [OzA_NiceTypeName("bold")]
        Bold,

        /// <summary>Bolder.</summary>
        [OzA_NiceTypeName("bolder")]
        Bolder,

        /// <summary>Lighter.</summary>
        [OzA_NiceTypeName("lighter")]
        Lighter,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("100")]
        x100,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("200")]
        x200,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("300")]
        x300,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("400")]
        x400,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("500")]
        x500,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("600")]
        x600,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("700")]
        x700,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("800")]
        x800,

        /// <summary>Weight value.</summary>
        [OzA_NiceTypeName("900")]
        x900,

        /// <summary>Initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial,

        /// <summary>Inherited.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit
    }
}

namespace Ozeki
{
    /// <summary>Data types.</summary>
    public enum OzDataType : sbyte
    {
        /// <summary>Varchar 40.</summary>
        Varchar40 = 0x00,

        /// <summary>Varchar 255.</summary>
        Varchar255 = 0x01,

        /// <summary>Varchar 1024.</summary>
        Varchar1024 = 0x02,

        /// <summary>Varchar 4096.</summary>
        Varchar4096 = 0x03,

        /// <summary>Text.</summary>
        Text = 0x04,

        /// <summary>Floating number.</summary>
        Double = 0x05,

        /// <summary>Integers.</summary>
        Int = 0x06,

        /// <summary>Date.</summary>
        Date = 0x07,

        /// <summary>Date and time.</summary>
        DateTime = 0x08,

        /// <summary>Boolean.</summary>
        Bool = 0x09,

        /// <summary>Binary (BLOB) column.</summary>
        Binary = 0x0A
    }
}

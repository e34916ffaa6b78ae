namespace Ozeki
{
    /// <summary>
    /// File extensions.
    /// </summary>
    public enum OzFileExtension
    {
        /// <summary>AVI</summary>
        [OzA_NiceTypeName("AVI")]
        AVI,

        /// <summary>CSS</summary>
        [OzA_NiceTypeName("CSS")]
        CSS,

        /// <summary>DOC</summary>
        [OzA_NiceTypeName("DOC")]
        DOC,

        /// <summary>EPS</summary>
        [OzA_NiceTypeName("EPS")]
        EPS,

        /// <summary>FLA</summary>
        [OzA_NiceTypeName("FLA")]
        FLA,

        /// <summary>FLV</summary>
        [OzA_NiceTypeName("FLV")]
        FLV,

        /// <summary>GIF</summary>
        [OzA_NiceTypeName("GIF")]
        GIF,

        /// <summary>HTML</summary>
        [OzA_NiceTypeName("HTML")]
        HTML,

        /// <summary>JPG</summary>
        [OzA_NiceTypeName("JPG")]
        JPG,

        /// <summary>MDB</summary>
        [OzA_NiceTypeName("MDB")]
        MDB,

        /// <summary>MID</summary>
        [OzA_NiceTypeName("MID")]
        MID,

        /// <summary>MOV</summary>
        [OzA_NiceTypeName("MOV")]
        MOV,

        /// <summary>MP3</summary>
        [OzA_NiceTypeName("MP3")]
        MP3,

        /// <summary>MPG</summary>
        [OzA_NiceTypeName("MPG")]
        MPG,

        /// <summary>OGG</summary>
        [OzA_NiceTypeName("OGG")]
        OGG,

        /// <summary>PDF</summary>
        [OzA_NiceTypeName("PDF")]
        PDF,

        /// <summary>PHP</summary>
        [OzA_NiceTypeName("PHP")]
        PHP,

        /// <summary>PPT</summary>
        [OzA_NiceTypeName("PPT")]
        PPT,

        /// <summary>PSD</summary>
        [OzA_NiceTypeName("PSD")]
        PSD,

        /// <summary>TXT</summary>
        [OzA_NiceTypeName("TXT")]
        TXT,

        /// <summary>WAV</summary>
        [OzA_NiceTypeName("WAV")]
        WAV,

        /// <summary>WMV</summary>
        [OzA_NiceTypeName("WMV")]
        WMV,
        
        /// <summary>XLS</summary>
        [OzA_NiceTypeName("XLS")]
        XLS,

        /// <summary>XML</summary>
        [OzA_NiceTypeName("XML")]
        XML,

        /// <summary>ZIP</summary>
        [OzA_NiceTypeName("ZIP")]
        ZIP
    }
}

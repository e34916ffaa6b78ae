/*
 * Lists character sets as a byte-sized enum, pairing each member with a display string through the
 * OzA_NiceTypeName attribute. The identifier is what C# code and Enum.ToString see. The attribute
 * holds the exact spelling, with hyphens and mixed casing that an identifier cannot always
 * reproduce. Numbers are written out explicitly from 0 to 140 with no gaps, so a member's value
 * does not depend on its position in the list. Code that needs the display string must read the
 * attribute, since the enum itself offers no conversion between the two forms.
 */
namespace Ozeki
{
    /// <summary>
    /// The byte base type limits every value to 0 through 255. Values 0 to 140 are taken, so 115
    /// more members fit before an explicit value of 256 stops compiling. Any byte can still be cast
    /// to OzCharset, and Enum.ToString on an unlisted value such as (OzCharset)200 returns "200"
    /// rather than a name.
    /// </summary>
    public enum OzCharset : byte
    {
        /// <summary>
        /// None is 0, so default(OzCharset), a new array of this type and an unset field all read
        /// as None rather than Default.
        /// </summary>
        [OzA_NiceTypeName("None")]
        None              =   0,
        /// <summary>
        /// A hyphen cannot appear in a C# identifier, so the display name "ASMO-708" becomes the
        /// member ASMO_708; the attribute keeps the original text, and the same swap recurs
        /// throughout the list.
        /// </summary>
        [OzA_NiceTypeName("ASMO-708")]
        ASMO_708          =   1,
        [OzA_NiceTypeName("big5")]
        big5              =   2,
        [OzA_NiceTypeName("cp1025")]
        cp1025            =   3,
        [OzA_NiceTypeName("cp866")]
        cp866             =   4,
        [OzA_NiceTypeName("cp875")]
        cp875             =   5,
        [OzA_NiceTypeName("csISO2022JP")]
        csISO2022JP       =   6,
        /// <summary>
        /// Default is an ordinary member with value 7; a zero value is None, so a check for Default
        /// does not catch a field that was never set.
        /// </summary>
        [OzA_NiceTypeName("Default")]
        Default           =   7,
        [OzA_NiceTypeName("DOS-720")]
        DOS_720           =   8,
        [OzA_NiceTypeName("DOS-862")]
        DOS_862           =   9,
        [OzA_NiceTypeName("EUC-CN")]
        EUC_CN            =   10,
        /// <summary>
        /// EUC_JP (11) and euc_jp (12) are separate members because identifiers are case-sensitive;
        /// their display names "EUC-JP" and "euc-jp" also differ only in case, so any
        /// case-insensitive match on either form finds both.
        /// </summary>
        [OzA_NiceTypeName("EUC-JP")]
        EUC_JP            =   11,
        [OzA_NiceTypeName("euc-jp")]
        euc_jp            =   12,
        /// <summary>
        /// Identifier and display name can differ in case as well as separator: Enum.ToString gives
        /// "EUC_KR" while the attribute gives "euc-kr", so matching one against the other needs
        /// both handled, and only the attribute text is exact.
        /// </summary>
        [OzA_NiceTypeName("euc-kr")]
        EUC_KR            =   13,
        [OzA_NiceTypeName("GB18030")]
        GB18030           =   14,
        [OzA_NiceTypeName("gb2312")]
        GB2312            =   15,
        [OzA_NiceTypeName("hz-gb-2312")]
        hz_gb_2312        =   16,
        [OzA_NiceTypeName("IBM00858")]
        IBM00858          =   17,
        [OzA_NiceTypeName("IBM00924")]
        IBM00924          =   18,
        [OzA_NiceTypeName("IBM01047")]
        IBM01047          =   19,
        [OzA_NiceTypeName("IBM01140")]
        IBM01140          =   20,
        [OzA_NiceTypeName("IBM01141")]
        IBM01141          =   21,
        [OzA_NiceTypeName("IBM01142")]
        IBM01142          =   22,
        [OzA_NiceTypeName("IBM01143")]
        IBM01143          =   23,
        [OzA_NiceTypeName("IBM01144")]
        IBM01144          =   24,
        [OzA_NiceTypeName("IBM01145")]
        IBM01145          =   25,
        [OzA_NiceTypeName("IBM01146")]
        IBM01146          =   26,
        [OzA_NiceTypeName("IBM01147")]
        IBM01147          =   27,
        [OzA_NiceTypeName("IBM01148")]
        IBM01148          =   28,
        [OzA_NiceTypeName("IBM01149")]
        IBM01149          =   29,
        [OzA_NiceTypeName("IBM037")]
        IBM037            =   30,
        [OzA_NiceTypeName("IBM1026")]
        IBM1026           =   31,
        [OzA_NiceTypeName("IBM273")]
        IBM273            =   32,
        [OzA_NiceTypeName("IBM277")]
        IBM277            =   33,
        [OzA_NiceTypeName("IBM278")]
        IBM278            =   34,
        [OzA_NiceTypeName("IBM280")]
        IBM280            =   35,
        [OzA_NiceTypeName("IBM284")]
        IBM284            =   36,
        [OzA_NiceTypeName("IBM285")]
        IBM285            =   37,
        [OzA_NiceTypeName("IBM290")]
        IBM290            =   38,
        [OzA_NiceTypeName("IBM297")]
        IBM297            =   39,
        [OzA_NiceTypeName("IBM420")]
        IBM420            =   40,
        [OzA_NiceTypeName("IBM423")]
        IBM423            =   41,
        [OzA_NiceTypeName("IBM424")]
        IBM424            =   42,
        [OzA_NiceTypeName("IBM437")]
        IBM437            =   43,
        [OzA_NiceTypeName("IBM500")]
        IBM500            =   44,
        /// <summary>
        /// The IBM code pages mix casings in their display names: IBM437 shows as "IBM437" but
        /// IBM737 as "ibm737", though both identifiers are upper case, so an exact comparison must
        /// use the attribute string.
        /// </summary>
        [OzA_NiceTypeName("ibm737")]
        IBM737            =   45,
        [OzA_NiceTypeName("ibm775")]
        IBM775            =   46,
        [OzA_NiceTypeName("ibm850")]
        IBM850            =   47,
        [OzA_NiceTypeName("ibm852")]
        IBM852            =   48,
        [OzA_NiceTypeName("IBM855")]
        IBM855            =   49,
        [OzA_NiceTypeName("ibm857")]
        IBM857            =   50,
        [OzA_NiceTypeName("IBM860")]
        IBM860            =   51,
        [OzA_NiceTypeName("ibm861")]
        IBM861            =   52,
        [OzA_NiceTypeName("IBM863")]
        IBM863            =   53,
        [OzA_NiceTypeName("IBM864")]
        IBM864            =   54,
        [OzA_NiceTypeName("IBM865")]
        IBM865            =   55,
        [OzA_NiceTypeName("ibm869")]
        IBM869            =   56,
        [OzA_NiceTypeName("IBM870")]
        IBM870            =   57,
        [OzA_NiceTypeName("IBM871")]
        IBM871            =   58,
        [OzA_NiceTypeName("IBM880")]
        IBM880            =   59,
        [OzA_NiceTypeName("IBM905")]
        IBM905            =   60,
        [OzA_NiceTypeName("IBM-Thai")]
        IBM_Thai          =   61,
        [OzA_NiceTypeName("iso-2022-jp")]
        iso_2022_jp       =   62,
        [OzA_NiceTypeName("iso-2022-kr")]
        iso_2022_kr       =   63,
        [OzA_NiceTypeName("iso-8859-1")]
        iso_8859_1        =   64,
        [OzA_NiceTypeName("iso-8859-13")]
        iso_8859_13       =   65,
        [OzA_NiceTypeName("iso-8859-15")]
        iso_8859_15       =   66,
        [OzA_NiceTypeName("iso-8859-2")]
        iso_8859_2        =   67,
        [OzA_NiceTypeName("iso-8859-3")]
        iso_8859_3        =   68,
        [OzA_NiceTypeName("iso-8859-4")]
        iso_8859_4        =   69,
        [OzA_NiceTypeName("iso-8859-5")]
        iso_8859_5        =   70,
        [OzA_NiceTypeName("iso-8859-6")]
        iso_8859_6        =   71,
        [OzA_NiceTypeName("iso-8859-7")]
        iso_8859_7        =   72,
        [OzA_NiceTypeName("iso-8859-8")]
        iso_8859_8        =   73,
        /// <summary>
        /// Each hyphen becomes an underscore, so "iso-8859-8-i" maps to iso_8859_8_i and stays a
        /// separate member from iso_8859_8 at 73.
        /// </summary>
        [OzA_NiceTypeName("iso-8859-8-i")]
        iso_8859_8_i      =   74,
        [OzA_NiceTypeName("iso-8859-9")]
        iso_8859_9        =   75,
        [OzA_NiceTypeName("Johab")]
        Johab             =   76,
        [OzA_NiceTypeName("koi8-r")]
        koi8_r            =   77,
        [OzA_NiceTypeName("koi8-u")]
        koi8_u            =   78,
        /// <summary>
        /// Here the display name already holds underscores, "ks_c_5601-1987", so replacing every
        /// underscore in the identifier with a hyphen would give "ks-c-5601-1987" instead of the
        /// attribute text.
        /// </summary>
        [OzA_NiceTypeName("ks_c_5601-1987")]
        ks_c_5601_1987    =   79,
        [OzA_NiceTypeName("macintosh")]
        macintosh         =   80,
        [OzA_NiceTypeName("shift_jis")]
        shift_jis         =   81,
        /// <summary>
        /// unicodeFFFE needs no change, so its identifier and display name are the same string.
        /// </summary>
        [OzA_NiceTypeName("unicodeFFFE")]
        unicodeFFFE       =   82,
        [OzA_NiceTypeName("us-ascii")]
        us_ascii          =   83,
        [OzA_NiceTypeName("utf-16")]
        utf_16            =   84,
        [OzA_NiceTypeName("utf-32")]
        utf_32            =   85,
        [OzA_NiceTypeName("utf-32BE")]
        utf_32BE          =   86,
        [OzA_NiceTypeName("utf-7")]
        utf_7             =   87,
        [OzA_NiceTypeName("utf-8")]
        utf_8             =   88,
        [OzA_NiceTypeName("windows-1250")]
        windows_1250      =   89,
        [OzA_NiceTypeName("windows-1251")]
        windows_1251      =   90,
        /// <summary>
        /// The display name here starts with a capital, "Windows-1252", while the identifier and
        /// the neighbouring display names use lower-case windows.
        /// </summary>
        [OzA_NiceTypeName("Windows-1252")]
        windows_1252      =   91,
        [OzA_NiceTypeName("windows-1253")]
        windows_1253      =   92,
        [OzA_NiceTypeName("windows-1254")]
        windows_1254      =   93,
        [OzA_NiceTypeName("windows-1255")]
        windows_1255      =   94,
        [OzA_NiceTypeName("windows-1256")]
        windows_1256      =   95,
        [OzA_NiceTypeName("windows-1257")]
        windows_1257      =   96,
        [OzA_NiceTypeName("windows-1258")]
        windows_1258      =   97,
        [OzA_NiceTypeName("windows-874")]
        windows_874       =   98,
        [OzA_NiceTypeName("x-Chinese-CNS")]
        x_Chinese_CNS     =   99,
        [OzA_NiceTypeName("x-Chinese-Eten")]
        x_Chinese_Eten    =  100,
        [OzA_NiceTypeName("x-cp20001")]
        x_cp20001         =  101,
        [OzA_NiceTypeName("x-cp20003")]
        x_cp20003         =  102,
        [OzA_NiceTypeName("x-cp20004")]
        x_cp20004         =  103,
        [OzA_NiceTypeName("x-cp20005")]
        x_cp20005         =  104,
        [OzA_NiceTypeName("x-cp20261")]
        x_cp20261         =  105,
        [OzA_NiceTypeName("x-cp20269")]
        x_cp20269         =  106,
        [OzA_NiceTypeName("x-cp20936")]
        x_cp20936         =  107,
        [OzA_NiceTypeName("x-cp20949")]
        x_cp20949         =  108,
        [OzA_NiceTypeName("x-cp50227")]
        x_cp50227         =  109,
        [OzA_NiceTypeName("x-EBCDIC-KoreanExtended")]
        x_EBCDIC_KoreanExtended  = 110,
        [OzA_NiceTypeName("x-Europa")]
        x_Europa          =  111,
        [OzA_NiceTypeName("x-IA5")]
        x_IA5             =  112,
        [OzA_NiceTypeName("x-IA5-German")]
        x_IA5_German      =  113,
        [OzA_NiceTypeName("x-IA5-Norwegian")]
        x_IA5_Norwegian   =  114,
        [OzA_NiceTypeName("x-IA5-Swedish")]
        x_IA5_Swedish     =  115,
        [OzA_NiceTypeName("x-iscii-as")]
        x_iscii_as        =  116,
        [OzA_NiceTypeName("x-iscii-be")]
        x_iscii_be        =  117,
        [OzA_NiceTypeName("x-iscii-de")]
        x_iscii_de        =  118,
        [OzA_NiceTypeName("x-iscii-gu")]
        x_iscii_gu        =  119,
        [OzA_NiceTypeName("x-iscii-ka")]
        x_iscii_ka        =  120,
        [OzA_NiceTypeName("x-iscii-ma")]
        x_iscii_ma        =  121,
        [OzA_NiceTypeName("x-iscii-or")]
        x_iscii_or        =  122,
        [OzA_NiceTypeName("x-iscii-pa")]
        x_iscii_pa        =  123,
        [OzA_NiceTypeName("x-iscii-ta")]
        x_iscii_ta        =  124,
        [OzA_NiceTypeName("x-iscii-te")]
        x_iscii_te        =  125,
        /// <summary>
        /// The x-mac block runs from 126 to 140 and closes the list.
        /// </summary>
        [OzA_NiceTypeName("x-mac-arabic")]
        x_mac_arabic      =  126,
        [OzA_NiceTypeName("x-mac-chinesesimp")]
        x_mac_chinesesimp =  127,
        [OzA_NiceTypeName("x-mac-chinesetrad")]
        x_mac_chinesetrad =  128,
        [OzA_NiceTypeName("x-mac-croatian")]
        x_mac_croatian    =  129,
        [OzA_NiceTypeName("x-mac-cyrillic")]
        x_mac_cyrillic    =  130,
        [OzA_NiceTypeName("x-mac-greek")]
        x_mac_greek       =  131,
        [OzA_NiceTypeName("x-mac-hebrew")]
        x_mac_hebrew      =  132,
        [OzA_NiceTypeName("x-mac-icelandic")]
        x_mac_icelandic   =  133,
        [OzA_NiceTypeName("x-mac-japanese")]
        x_mac_japanese    =  134,
        [OzA_NiceTypeName("x-mac-korean")]
        x_mac_korean      =  135,
        [OzA_NiceTypeName("x-mac-romanian")]
        x_mac_romanian    =  136,
        [OzA_NiceTypeName("x-mac-thai")]
        x_mac_thai        =  137,
        [OzA_NiceTypeName("x_mac_ce")]
        x_mac_ce          =  138,
        [OzA_NiceTypeName("x-mac-turkish")]
        x_mac_turkish     =  139,
        /// <summary>
        /// x_mac_ukrainian is the last member at 140 and has no trailing comma; a member added
        /// after it needs a comma here and the next free value, 141, written explicitly to keep the
        /// sequence.
        /// </summary>
        [OzA_NiceTypeName("x-mac-ukrainian")]
        x_mac_ukrainian   =  140
    }

}

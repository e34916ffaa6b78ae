namespace Ozeki;

/// <summary>
/// Horizontal rule styles: style1 to style6, and blank.
/// </summary>
public enum HRStyle : byte
{
    [OzA_NiceTypeName("style1")]
    Style1 = 0,
    [OzA_NiceTypeName("style2")]
    Style2,
    [OzA_NiceTypeName("style3")]
    Style3,
    [OzA_NiceTypeName("style4")]
    Style4,
    [OzA_NiceTypeName("style5")]
    Style5,
    [OzA_NiceTypeName("style6")]
    Style6,
    [OzA_NiceTypeName("blank")]
    Blank
}

/*
 * Syntax languages as byte values, with NONE at 0 and JSON last at 13.
 */
namespace Ozeki;

public enum SolvaVexSyntax : byte
{
    [OzA_NiceTypeName("NONE")]
    NONE = 0,
    [OzA_NiceTypeName("HTML")]
    HTML,
    [OzA_NiceTypeName("SQL")]
    SQL,
    /// <summary>
    /// Labels can differ from member names: CPP is shown as C++ and CSHARP as C#.
    /// </summary>
    [OzA_NiceTypeName("C++")]
    CPP,
    [OzA_NiceTypeName("JAVA")]
    JAVA,
    [OzA_NiceTypeName("C#")]
    CSHARP,
    [OzA_NiceTypeName("PHP")]
    PHP,
    [OzA_NiceTypeName("PERL")]
    PERL,
    [OzA_NiceTypeName("RUBY")]
    RUBY,
    [OzA_NiceTypeName("PYTHON")]
    PYTHON,
    [OzA_NiceTypeName("CSS")]
    CSS,
    [OzA_NiceTypeName("XML")]
    XML,
    [OzA_NiceTypeName("VB")]
    VB,
    [OzA_NiceTypeName("JSON")]
    JSON
}

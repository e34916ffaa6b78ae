namespace Ozeki;

/// <summary>
/// Hidden is 0, so an unset value means hidden.
/// </summary>
public enum OzVisibility : byte {

    [OzA_NiceTypeName("Hidden")]
    Hidden,

    [OzA_NiceTypeName("Visible")]
    Visible,

    [OzA_NiceTypeName("Conditional visibility")]
    VisibleOnCondition

}

/*
 * Choices for CSS text-justify, numbered 0 (Auto) to 9 (Inherit). Underscores in member names
 * stand for the hyphens of the display text, so Inter_Word shows as inter-word.
 */
namespace Ozeki;

public enum TextJustify : int {
    [OzA_NiceTypeName("auto")]
    Auto,
    [OzA_NiceTypeName("inter-word")]
    Inter_Word,
    [OzA_NiceTypeName("inter-ideograph")]
    Inter_Ideograph,
    [OzA_NiceTypeName("inter-cluster")]
    Inter_Cluster,
    [OzA_NiceTypeName("distribute")]
    Distribute,
    [OzA_NiceTypeName("kashida")]
    Kashida,
    [OzA_NiceTypeName("trim")]
    Trim,
    [OzA_NiceTypeName("none")]
    None,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}

/*
 * Separator placement relative to a node: BeforeNode is 0, AfterNode is 1.
 */
namespace Ozeki;

public enum NavPanelSeparatorType : byte
{
    BeforeNode,
    AfterNode
}

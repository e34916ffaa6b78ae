/*
 * V33 and V3_3 are separate members, valued 0 and 2.
 */
namespace CyvaRix.Config.Types
{
    public enum SmppVersion
    {
        V33,
        V34,

        V3_3,
        V3_4
    }
}

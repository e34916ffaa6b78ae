/*
 * Selects an MM7 schema variant; the eighteen members get implicit values 0 to 17 in listed order,
 * so inserting one renumbers all later members.
 */
namespace CyvaRix.Config.Types
{
    public enum Mm7Schema
    {
        REL_5_MM7_1_0,
        REL_5_MM7_1_1,
        REL_5_MM7_1_2,
        REL_5_MM7_1_3,
        REL_5_MM7_1_4,
        REL_5_MM7_1_5,
        REL_6_MM7_1_0,
        REL_6_MM7_1_0_MntYemen,
        REL_6_MM7_1_1,
        REL_6_MM7_1_2,
        REL_6_MM7_1_3,
        REL_6_MM7_1_4,
        KuwaitWataniya,
        REL_5_MM7_1_2_Sabafon,
        REL_5_MM7_1_2_Maxis,
        Ericcson,
        McelMozambique,
        Starhub
    }
}

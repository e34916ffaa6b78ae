/*
 * MMS version names valued 0 to 18 in listed order; v5_10_0 comes right after v5_9_0, so numeric
 * order follows version order.
 */
namespace CyvaRix.Config.Types
{
    public enum MmsVersion
    {
        v5_1_0,
        v5_2_0,
        v5_3_0,
        v5_4_0,
        v5_5_0,
        v5_6_0,
        v5_7_0,
        v5_8_0,
        v5_9_0,
        v5_10_0,
        v5_11_0,
        v6_1_0,
        v6_2_0,
        v6_3_0,
        v6_4_0,
        v6_5_0,
        v6_6_0,
        v6_7_0,
        v6_8_0
    }
}

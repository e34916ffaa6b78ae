/*
 * Backed by uint, so UssdChargeInd carries it as four bytes.
 */
namespace vallaDex.Protocol.Components
{
    public enum ChargeType : uint
    {
        Free = 0,
        PerMessage = 1,
        PerMonthlyFlatRate = 2,
        PerMonthlyFlatRateForDownlink = 3
    }
}

/*
 * International is 0 here, while Ton.International is 1.
 */
namespace CyvaRix.Config.Types
{
    public enum TonStr
    {
        International,
        National
    }
}

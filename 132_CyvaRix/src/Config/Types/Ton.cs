/*
 * Type-of-number codes 0 to 6, plus Empty at -1; default(Ton) is Unknown, not Empty.
 */
namespace CyvaRix.Config.Types
{
    public enum Ton
    {
        Empty = -1,
        Unknown = 0,
        International = 1,
        National = 2,
        NetworkSpecific = 3,
        SubscriberNumber = 4,
        Alphanumerid = 5,
        Abriviated = 6
    }
}

/*
 * Numbering plan codes 0 to 9, plus Empty at -1; default(Npi) is Unknown, not Empty.
 */
namespace CyvaRix.Config.Types
{
    public enum Npi
    {
        Empty = -1,
        Unknown = 0,
        Isdn = 1,
        Data = 2,
        Telex = 3,
        LandMobile = 4,
        National = 5,
        Private = 6,
        Ermes = 7,
        Internet = 8,
        WapClientId = 9
    }
}

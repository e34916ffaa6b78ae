/*
 * Default is 0, so an unset Charset field reads as Default.
 */
namespace CyvaRix.Config.Types
{
    public enum Charset
    {
        Default,
        Gsm7Bit,
        Iso88591,
        Ucs2,
        Ia5Ao,
        Ia5At
    }
}

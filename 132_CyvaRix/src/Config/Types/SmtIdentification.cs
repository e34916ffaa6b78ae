/*
 * Empty is 0 here, so default(SmtIdentification) is Empty.
 */
namespace CyvaRix.Config.Types
{
    public enum SmtIdentification
    {
        Empty = 0,
        ClientAdC = 1,
        CustomAdC = 2,
        AdC0 = 3
    }
}

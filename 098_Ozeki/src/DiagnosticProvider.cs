/*
 * Declares an item manager over DiagnosticTime entries, adding only an empty constructor.
 */
namespace Ozeki
{
    public class DiagnosticProvider : OzItemManager<DiagnosticTime>
    {
        public DiagnosticProvider()
        {
        }
    }
}

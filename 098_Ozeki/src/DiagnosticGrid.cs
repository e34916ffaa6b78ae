/*
 * Shows DiagnosticTime rows in a grid whose data comes from a DiagnosticProvider that the grid
 * creates for itself.
 */
namespace Ozeki
{
    public class DiagnosticGrid : OzGPC_Grid<DiagnosticTime>
    {
        public DiagnosticGrid() 
            : 
            base(new DiagnosticProvider(), null, null, true)
        {
            return;
        }
    }
}

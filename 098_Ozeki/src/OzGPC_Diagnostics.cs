/*
 * Diagnostics panel with a Refresh button over a DiagnosticGrid; a click rebuilds the grid's table
 * and refreshes the grid. Dispose releases the grid, the provider and the button, then the base
 * list.
 */
namespace Ozeki
{    
    public class OzGPC_Diagnostics : OzGPC_Performance
    {
        private DiagnosticGrid _grid;
        private DiagnosticProvider provider;

        OzGPC_Button diagButt;

        public OzGPC_Diagnostics()
        {
            diagButt = new OzGPC_Button("Refresh");
            diagButt.JS.OnClick += DiagButt_OnClick;

            // This provider is separate from the one the grid creates for itself, and it is
            // disposed only here.
            provider = new  DiagnosticProvider();
            _grid = new DiagnosticGrid();

            // The list is vertical, so this order puts the button above the grid.
            Add(diagButt);            
            Add(_grid);            
        }

        private void DiagButt_OnClick(object sender, OzAjaxUpdateArgs e)
        {
           _grid.GenerateTable(true);
            _grid.Refresh();

        }

        public override void Dispose()
        {
            // Checked outside the lock so that a repeat call skips locking, and checked again
            // inside the lock in case another thread finished disposing first.
            if (IsDisposed == true)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                {
                    return;
                }

                if (_grid != null)
                {
                    _grid.Dispose();
                    _grid = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }

                if (diagButt != null)
                {
                    // The handler is unhooked before the button is disposed, so the button keeps
                    // no reference to this panel.
                    diagButt.JS.OnClick -= DiagButt_OnClick;
                    diagButt.Dispose();
                    diagButt = null;
                }

                base.Dispose();
            }
        }
    }
}

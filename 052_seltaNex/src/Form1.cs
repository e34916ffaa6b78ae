/*
 * Shows a tabbed form of database and SQL template controls, with no behavior attached.
 */
using System.Windows.Forms;


namespace seltaNex
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Builds every control; the control fields stay null until it runs.
            InitializeComponent();
        }
    }
}

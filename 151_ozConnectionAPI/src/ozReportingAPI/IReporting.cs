using System.Windows.Forms;

namespace ozReportingAPI {

    // interface provided by the host to a reporting module
    public interface IReporting {
        string GetConfigDir();

        /// <summary>
        /// A host setting by name (e.g. "reportDBConn", "dateFormat"); null when not set.
        /// </summary>
        object GetParameter(string name);

        void LoadForm(Form form, string fileName);
        void SaveForm(Form form, string fileName);

        void Log(string message);

        void RegisterMenuItem(OzReportingEventsImpl module, string menuItemName, bool mainMenu);

        /// <summary>
        /// Translates a text of the module's user interface.
        /// </summary>
        string Tr(OzReportingEventsImpl module, string text);
    }
}

using System.Collections;
using System.Windows.Forms;

namespace ozApplicationAPI {

    // interface provided by the host to an application (service) for access to main environment features
    public interface IApplication {
        /// <summary>
        /// Adds a menu item of the application; a click on it calls OnMenuItemClick, and with
        /// menuItemFormHandleEnabled a posted form calls OnFormPost.
        /// </summary>
        void RegisterMenuItem(string name, bool menuItemFormHandleEnabled, bool configurable);
        void UnRegisterMenuItem(string menuItemName);

        /// <summary>
        /// The directory where the application keeps its configuration files.
        /// </summary>
        string GetConfigDir();

        /// <summary>
        /// Form settings are kept in a file as name/value pairs: by form name into a Hashtable, or
        /// straight into the controls of a form.
        /// </summary>
        void LoadForm(string formName, string fileName, out Hashtable formData);
        void SaveForm(string formName, string fileName, Hashtable formData);
        void LoadForm(Form form, string fileName);
        void SaveForm(Form form, string fileName);

        void Log(string message);
        bool CanLogMsgs { get; }
        bool CanLogComm { get; }

        /// <summary>
        /// Hands a message to the host for sending; returns the message id the host gave it.
        /// </summary>
        string SendMessage(OzApplicationSMS sms);

        /// <summary>
        /// Turns response text of the form {type}{sender}{...}{recipient}{text} (one message per
        /// line) into messages.
        /// </summary>
        void ParseMessages(string text, ref OzApplicationSMS[] messages);
    }
}

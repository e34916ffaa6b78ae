/*
 * Adds a name to the file manager message box. Page_Notepad_Home uses the name to decide which
 * follow-up to run when the answer arrives, such as "Save" or "NewFile".
 */
namespace Ozeki
{
    /// <summary>
    /// Represents a gpc notepad message box.
    /// </summary>
    internal class OzGPC_Notepad_MessageBox : OzGPC_FileManager_MessageBox
    {
        #region Properties (1)

        public string MessageBoxName { get; private set; }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_Notepad_MessageBox" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="text">The text.</param>
        public OzGPC_Notepad_MessageBox(string name, string text, OzMessageBoxType type)
            : base(text, string.Empty, type)
        {
            MessageBoxName = name;
        }

        #endregion Constructors
    }
}

namespace Ozeki
{
	/// <summary>
	/// Represents the icons of the notepad.
	/// </summary>
    internal class OzIcon_Notepad
    {
        #region Fields (2)

		/// <summary>
        /// The icon name of the notepad
        /// </summary>
        public const string Notepad = "oz-app-notepad-desktop.svg";
		/// <summary>
		/// The notepad wrap tick icon
		/// </summary>
        public const string NotepadWrapTick = "oz-app-notepad-tick.svg";

        #endregion Fields
    }
}

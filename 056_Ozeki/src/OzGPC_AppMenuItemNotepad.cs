/*
 * Renders one Notepad menu entry as a bare list item whose click runs the item's OnClickJS.
 */
namespace Ozeki
{
    using System.Text;

    /// <summary>
    /// Represents a gpc app notepad menu item.
    /// </summary>
    internal class OzGPC_AppMenuItemNotepad : OzGPC_MenuItemResponsive
    {
        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_AppMenuItemNotepad" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="icon">The icon.</param>
        public OzGPC_AppMenuItemNotepad(string name, string icon)
            : base(null, name, null, null)
        {
            SetIcon(icon);
        }

        #endregion Constructors

        #region Methods (1)

        // Public Methods (1)

        /// <summary>
        /// Index as HTML.
        /// </summary>
        /// <param name="requestParams">The request parameters.</param>
        /// <returns>The markupreturned to the client-side.</returns>
        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            StringBuilder sb = new StringBuilder();
            // OnClickJS sits inside a double-quoted attribute, so callers build it with single
            // quotes only. Model.Label is appended as markup, which lets the Word Wrap item embed
            // its tick image in the label.
            sb.Append("<li onclick=\"" + OnClickJS + "\"><a href=\"javascript:void(0)\">").Append(Model.Label).Append("</a></li>");
            return sb.ToString();
        }

        #endregion Methods
    }
}

/*
 * Lays out the Notepad status bar as a horizontal row of four labels (length, words, line and
 * column) and loads their stylesheet.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Represents a gpc status bar notepad.
    /// </summary>
    internal class OzGPC_StatusBarNotepad : OzGPC_List
    {
        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_StatusBarNotepad" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public OzGPC_StatusBarNotepad(string id)
        {
            Orientation = OzListItemType.Horizontal;
            AddClass("StatusBarNotepadClass");
            // Each ID is the given ID plus a suffix. With "h1" the labels are h1_length, h1_words,
            // h1_ln and h1_col. Page_Notepad_Home passes its own ID.
            this.Add_Label("length: ").ID = id + "_length";
            this.Add_Label("words: ").ID = id + "_words";
            this.Add_Label("Ln: ").ID = id + "_ln";
            this.Add_Label("Col: ").ID = id + "_col";
        }

        #endregion Constructors
        /// <summary>
        /// Get the HTML head elements. 
        /// It is used at every page GPC. 
        /// Notes: The head elements are download from the servers at the beginning of the establish of the web connection 
        /// before sending any markupstring (<c>Index()</c> function).
        /// </summary>
        /// <returns>The list of the HTML head elements.</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            // The base head elements are kept, and StatusBarNotepad.css is appended.
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("StatusBarNotepad.css"));
            return list;
        }
    }
}

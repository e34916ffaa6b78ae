/*
 * Message shown as a status hint: icon, main text, sub text, a creation time and an optional click
 * action. OzGPC_StatusHint runs that action when the item is selected. The shorter constructors
 * chain down to the four-argument one, filling in "" for the missing parts and OzDateTime.Now for
 * the time.
 */
namespace Ozeki
{
    public class OzTrayStatusHint
    {
        /// <summary>
        /// The parameter defaults to null; OzGPC_StatusHint passes the click's AJAX arguments.
        /// </summary>
        public delegate void ItemClickActionDelegate(OzAjaxUpdateArgs e = null);

        #region Properties

        public string Icon { get; set; }

        public string Text { get; set; }

        public string SubText { get; set; }

        #endregion

        #region Fields

        public bool Sound;
        public System.DateTime Created;
        public bool OverrideExistingText;

        public ItemClickActionDelegate ItemClickAction;

        #endregion

        #region Constructor

        /// <summary>
        /// Example: new OzTrayStatusHint("Saved") gives Icon "", SubText "" and Created set to now,
        /// so the item shows no image.
        /// </summary>
        public OzTrayStatusHint(string text) : this("", text, "")
        { }

        public OzTrayStatusHint(string text, string subtext) : this("", text, subtext)
        { }

        public OzTrayStatusHint(string icon, string text, string subtext)
            : this(OzDateTime.Now, icon, text, subtext)
        { }

        public OzTrayStatusHint(System.DateTime created, string icon, string text, string subtext)
        {
            Created = created;
            Icon = icon;
            Text = text;
            SubText = subtext;
        }

        #endregion
    }
}

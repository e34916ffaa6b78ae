/*
 * Content of one status hint: an optional icon, main text and sub text, plus an optional action
 * run when its item is clicked in the popup.
 */
using System;

namespace Ozeki
{
    public class OzTrayStatusHint
    {
        public bool Sound;
        public DateTime Created;
        public bool OverrideExistingText;
        public ItemClickActionDelegate ItemClickAction;

        public string Icon { get; set; }
        public string Text { get; set; }
        public string SubText { get; set; }

        /// <summary>
        /// The shorter constructors fill in an empty icon and sub text and stamp Created with the
        /// current time.
        /// </summary>
        public OzTrayStatusHint(string text) : this("", text, "")
        {
        }

        public OzTrayStatusHint(string text, string subtext) : this("", text, subtext)
        {
        }

        public OzTrayStatusHint(string icon, string text, string subtext) : this(OzDateTime.Now, icon, text, subtext)
        {
        }

        public OzTrayStatusHint(DateTime created, string icon, string text, string subtext)
        {
            Created = created;
            Icon = icon;
            Text = text;
            SubText = subtext;
        }

        /// <summary>
        /// The parameter is optional; the popup passes the click's update arguments.
        /// </summary>
        public delegate void ItemClickActionDelegate(OzAjaxUpdateArgs e = null);
    }
}

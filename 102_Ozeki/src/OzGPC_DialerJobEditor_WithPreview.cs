/*
 * Extends the dialer job editor with an HTML preview of the selected content, shown in a popup
 * cell added to table row 2. The preview is drawn after SetValue fills the form. It is drawn again
 * whenever the content changes on the page, after the base editor has rebuilt the connection list.
 */
#region


#endregion

namespace Ozeki
{
    /// <summary>
    ///     A <see cref="OzGPC_DialerJobEditor" /> that can also display the selected content's preview in a popup GPC.
    /// </summary>
    public class OzGPC_DialerJobEditor_WithPreview : OzGPC_DialerJobEditor, IInput
    {
        #region Constructors

        public OzGPC_DialerJobEditor_WithPreview() : base()
        {
        }

        /// <summary>
        /// No refresh is done here while the form is being filled; the page-driven path below
        /// passes true.
        /// </summary>
        public override void SetValue(object value)
        {
            base.SetValue(value);
            var selectedOption = Content.Options.Find(options => options.IsSelected);
            ContentOnChange(selectedOption, false);
        }

        /// <summary>
        /// The parameterless base constructor runs first, so the table rows exist before SetValue
        /// adds the preview.
        /// </summary>
        public OzGPC_DialerJobEditor_WithPreview(OzDialerJobRequest value)
        {
            SetValue(value);
        }

        #endregion

        #region Methods

        protected override void ContentChanged_SetConnection(OzGPC_Option option)
        {
            base.ContentChanged_SetConnection(option);
            ContentOnChange(option, true);
        }

        /// <summary>
        ///     Creates and set the preview of the selected item.
        /// </summary>
        /// <param name="option">Content's selected option.</param>
        private void ContentOnChange(OzGPC_Option option, bool refresh)
        {
            // If there is no selected option or the content ID is unknown, the method returns
            // early and any earlier preview stays in place.
            if (option == null)
                return;
            var content = OzContentManager.Instance[option.Value];
            if (content == null)
                return;
            var popup = new OzGPC_PopUpDesc(content.GetPreviewContent().GetHTML());
            // Row 2 starts with the two cells from TableAddRow. The first preview adds a third
            // cell and later previews replace it, so the row never grows past three cells.
            if (GetColumnsCount(2) == 2)
                AddCellToRow(new OzGPC_TableData(popup), 2);
            else
                SetCellData(new OzGPC_TableData(popup), 2, 2);
            if (refresh)
                Refresh();
        }

        #endregion

        #region Unused Interface Implementations

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                base.Dispose();
            }
        }

        #endregion
    }
}

/*
 * Admin panel section for synchronized folders. It stacks an explanatory section title above the
 * synchronized-folder manager's grid-and-form control, and it disposes both children when it is
 * disposed.
 */
namespace Ozeki
{
	public class OzGPC_SynchronizedFolders : OzGPC_List
	{
		private
			OzGPC_SectionTitle _title;
            OzGPC _gridWithForm;

        public OzGPC_SynchronizedFolders()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Padding = "10px";
            CSSUpdate();

            _title = new OzGPC_SectionTitle("Service configurations");
            _title.Content = new OzGPC_Label("Here you can add directory and file paths, which contains configuration details for the specified services. " +
                "If the user modifies any of the configurations the Cluster will sync it on the slave computers.");
            _title.CSS.Box.Width = "100%";
            _title.CSSUpdate();
            Add(_title);

			// The manager supplies the whole grid-with-form control; it is added at full width.
			_gridWithForm = OzSynchronizedFolderManager.Instance.Admin();
			Add(_gridWithForm, "100%");
        }

        /// <summary>
        /// IsDisposed is checked again inside SYNC, so two concurrent calls dispose the children
        /// only once. The children are released and nulled before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_title != null)
                {
                    _title.Dispose();
                    _title = null;
                }

                if (this._gridWithForm != null)
                {
                    this._gridWithForm.Dispose();
                    this._gridWithForm = null;
                }

                base.Dispose();
            }
        }
    }
}

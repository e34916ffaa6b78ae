
/*
 * Context menu for a single file or folder row. Every action is passed to an
 * IOzFileContextMenuHandler, which knows the selected file. Items carry visibility classes defined
 * in the base menu. Rename opens a child dialog, prefilled with the selected name, and its OK
 * sends the new name to the handler. Dispose unhooks each handler it attached and then disposes
 * the items and the dialog.
 */
namespace Ozeki{
	public class OzGPC_FileRow_ContextMenu : OzGPC_FileManagerContextMenu{

		/// <summary>
		/// Receives all actions. Each click handler returns early when this is null.
		/// </summary>
		protected IOzFileContextMenuHandler Handler;

		private OzGPC_ContextMenuItem _itemOpen;
		private OzGPC_ContextMenuItem _itemDownload;
		private OzGPC_ContextMenuItem _itemRename;
		private OzGPC_ContextMenuItem _itemCopy;
		private OzGPC_ContextMenuItem _itemCut;
		private OzGPC_ContextMenuItem _itemDelete;
		private OzGPC_ContextMenuItem _itemProps;

		private OzGPC_DialogWindow _renameDialog;
		private OzGPC_TextBox _renameText;

		/// <summary>
		/// InitMenuItems is virtual and called here. An override therefore runs before the derived
		/// constructor's body and cannot rely on fields set there. InitProperties is private and
		/// runs after it, so Properties stays the last item even when a subclass overrides.
		/// </summary>
		public OzGPC_FileRow_ContextMenu(IOzFileContextMenuHandler handler, OzGPC source, string className) : base(source, className){
			Handler = handler;
			InitMenuItems();
			InitProperties();
		}

		/// <summary>
		/// The rename dialog is built first. The items then follow in the order Open, Download,
		/// Cut, Copy, Delete, Rename.
		/// </summary>
		protected virtual void InitMenuItems(){
			InitRenameDialog();

			_itemOpen = AddMenuItem("Open", string.Empty);
			_itemOpen.JS.OnClick += Open_OnClick;
			// Open is the bold default entry. It needs CSSUpdate because it changes a CSS value,
			// not just classes.
			_itemOpen.CSS.Text.FontWeight = OzFontWeight.Bold;
			_itemOpen.AddClass(ShowIfFileSupportedClass);
			_itemOpen.CSSUpdate();

			_itemDownload = AddMenuItem("Download", "file_download_icon.svg");
			_itemDownload.JS.OnClick += Download_OnClick;
			_itemDownload.AddClass(HideIfFolderClass);
			_itemDownload.AddClass(HideIfDriveClass);

			_itemCut = AddMenuItem("Cut", "file_cut_icon.svg");
			_itemCut.JS.OnClick += Cut_OnClick;
			_itemCut.AddClass(HideIfDriveClass);
			// Cut carries the recent-file class, which Copy does not, so the two can differ in
			// when they are hidden.
			_itemCut.AddClass(HideIfRecentFileClass);
			_itemCut.AddClass(HideIfLegoDIRClass);

			_itemCopy = AddMenuItem("Copy", "file_copy_icon.svg");
			_itemCopy.JS.OnClick += Copy_OnClick;
			_itemCopy.AddClass(HideIfDriveClass);
			_itemCopy.AddClass(HideIfLegoDIRClass);

			_itemDelete = AddMenuItem("Delete", "trash_icon.svg");
			_itemDelete.JS.OnClick += Delete_OnClick;
			_itemDelete.AddClass(HideIfDriveClass);

			_itemRename = AddMenuItem("Rename", "file_rename_icon.svg");
			_itemRename.JS.OnClick += Rename_OnClick;
			_itemRename.AddClass(HideIfDriveClass);
			_itemRename.AddClass(HideIfLegoClass);
		}

		private void InitProperties() {
			_itemProps = AddMenuItem("Properties", string.Empty);
			_itemProps.AddClass(HideIfLegoClass);
			_itemProps.JS.OnClick += Properties_OnClick;
		}

		private void Properties_OnClick(object sender, OzAjaxUpdateArgs e){
			if (Handler == null){ return; }
			Handler.ShowProperties();
		}

		private void InitRenameDialog(){
			var renameContent = new OzGPC_List
			{
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "10px",
			};
			renameContent.CSS.Box.AlignItems = BoxAlignItems.Center;
			renameContent.CSSUpdate();
			var renameLabel = new OzGPC_Label("File name:", "16px");
			_renameText = new OzGPC_TextBox();
			// No default text is set here. Rename_OnClick fills the box on every opening.
			_renameText.AutoFocus = true;
            renameContent.AddItems(renameLabel, _renameText);

			_renameDialog = new OzGPC_DialogWindow();
			_renameDialog.AddClass("FileRenameDialog");
			_renameDialog.Content = renameContent;
			_renameDialog.Title = new OzGPC_Label("Rename file");
			var renameCancel = _renameDialog.AddButton(new OzGPC_Button("Cancel"));
			renameCancel.CSS.Box.MarginLeft = "5px";
			renameCancel.CSSUpdate();
			_renameDialog.OkBtn.JS.OnClick += RenameOk_OnClick;
			// Same client hookup as the new-folder dialog: the textbox is linked to this dialog's
			// OK button by ID.
			_renameText.OnLoad = "InitFileRenameBox('" + _renameText.ID + "', '" + _renameDialog.OkBtn.ID + "');";
			Add(_renameDialog);
		}

		private void Open_OnClick(object sender, OzAjaxUpdateArgs e){
			if (Handler == null){ return; }
			// The selected file is passed on unchecked and may be null. The request comes from the
			// event arguments.
			var selectedFile = Handler.GetSelectedFile();
            Handler.OpenFile(selectedFile, e.Request);
        }

		private void Download_OnClick(object sender, OzAjaxUpdateArgs e){
			if (Handler == null) { return;  }
            var selectedFile = Handler.GetSelectedFile();
            Handler.DownloadFile(selectedFile, e.Request);
		}

		private void Rename_OnClick(object sender, OzAjaxUpdateArgs e){
			if (_renameDialog == null){ return; }
            // The name is taken fresh on each click and the box refreshed before Show, so the
            // dialog matches the row that is currently selected.
            var fileName = GetOldFileName();
            _renameText.Value = fileName;
			_renameText.Refresh();
			_renameDialog.Show(null);
		}

		private void RenameOk_OnClick(object sender, OzAjaxUpdateArgs e){
			if (Handler == null || _renameText == null) { return; }
            var newFileName = _renameText.Value;
            // Only the new name is sent. The handler resolves which file it applies to.
            Handler.RenameFile(newFileName);
		}

		/// <summary>
		/// Returns the selected file's name without directory or last extension. For example,
		/// "C:\docs\report.txt" gives "report" and "archive.tar.gz" gives "archive.tar". With no
		/// handler or no selection it returns an empty string.
		/// </summary>
		private string GetOldFileName() {
			if (Handler == null) { return string.Empty; }
            var selectedFile = Handler.GetSelectedFile();
            if (selectedFile == null) { return string.Empty; }
            return System.IO.Path.GetFileNameWithoutExtension(selectedFile.AbsolutePath);
        }
        
		private void Copy_OnClick(object sender, OzAjaxUpdateArgs e) {
			if (Handler == null) { return; }
			// Copy and Cut share CopyToClipboard and differ only in the action passed: Copy here,
			// Move for Cut.
			Handler.CopyToClipboard(OzFM_FileAction.Copy);
		}

		private void Cut_OnClick(object sender, OzAjaxUpdateArgs e) {
			if (Handler == null) { return; }
			Handler.CopyToClipboard(OzFM_FileAction.Move);
		}

		private void Delete_OnClick(object sender, OzAjaxUpdateArgs e) {
			if (Handler == null) { return; }
			Handler.DeleteSelectedFiles();
		}

		/// <summary>
		/// Same double-checked pattern as the grid menu. Here the rename dialog is unhooked and
		/// disposed first, then each item in turn, then the base.
		/// </summary>
		public override void Dispose() {
			if (IsDisposed) { return; }
			lock (SYNC) {
				if (IsDisposed) { return; }

				if (_renameDialog != null) {
					if (_renameDialog.OkBtn != null && _renameDialog.OkBtn.JS != null) {
						_renameDialog.OkBtn.JS.OnClick -= RenameOk_OnClick;
					}
					_renameDialog.Dispose();
					_renameDialog = null;
				}

				if (_itemOpen != null) {
					if (_itemOpen.JS != null){
						_itemOpen.JS.OnClick -= Open_OnClick;
					}
					_itemOpen.Dispose();
					_itemOpen = null;
				}
				if (_itemDownload != null) {
					if (_itemDownload.JS != null) {
						_itemDownload.JS.OnClick -= Download_OnClick;
					}
					_itemDownload.Dispose();
					_itemDownload = null;
				}
				if (_itemRename != null) {
					if (_itemRename.JS != null) {
						_itemRename.JS.OnClick -= Rename_OnClick;
					}
					_itemRename.Dispose();
					_itemRename = null;
				}
				if (_itemDelete != null) {
					if (_itemDelete.JS != null) {
						_itemDelete.JS.OnClick -= Delete_OnClick;
					}
					_itemDelete.Dispose();
					_itemDelete = null;
				}
				if (_itemCopy != null) {
					if (_itemCopy.JS != null) {
						_itemCopy.JS.OnClick -= Copy_OnClick;
					}
					_itemCopy.Dispose();
					_itemCopy = null;
				}
				if (_itemCut != null) {
					if (_itemCut.JS != null) {
						_itemCut.JS.OnClick -= Cut_OnClick;
					}
					_itemCut.Dispose();
					_itemCut = null;
				}
				if (_itemProps != null) {
					if (_itemProps.JS != null) {
						_itemProps.JS.OnClick -= Properties_OnClick;
					}
					_itemProps.Dispose();
					_itemProps = null;
				}
				base.Dispose();
			}
		}
	}
}

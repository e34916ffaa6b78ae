/*
 * Builds the file-manager page. A navigator sits on top, a split panel holds a folder tree on the
 * left and the folder's contents on the right, and a properties area sits below. ShowFolder is the
 * single path for changing folders: it stores the path in the session, rebuilds the top and right
 * content, updates the tree and can push to a bounded back/forward history. IndexB either opens a
 * folder named in the request or rebuilds from the last viewed folder. OnClientActionReceived
 * handles copies and transfers between local paths and remote connections, and a per-page
 * clipboard holds cut or copied items until a paste.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
	public class Page_FileManager_Home : OzGPC_List
	{

		private const bool FolderParamInUrlPath = false;
		private const string SessionDataName_LastViewedFolder = "ZenbeNexLastViewedFolder";
		private OzGPC_Container topContainer;
		private OzGPC_Container leftContainer;
		private OzGPC_Container rightContainer;
		private OzGPC_Container bottomContainer;
		protected string ListPath;
		/// <summary>
		/// Each entry pairs the action with its item. One CopyToClipboard call gives all its
		/// entries the same action.
		/// </summary>
		private List<KeyValuePair<OzFM_FileAction, OzFM>> _clipboard;
		private const int maxHistorySize = 10;
		/// <summary>
		/// Holds the visited folders, oldest first, up to maxHistorySize. currentIndex points at
		/// the folder now shown and is -1 while the history is empty.
		/// </summary>
		private List<OzFM> _lastVisitedDirectories;
		private int currentIndex;
		private OzGPC_FileProperties _propertiesWindow;

		/// <summary>
		/// Separates a connection key from a path in the locations the client sends.
		/// </summary>
		private static readonly string[] _separator = new string[] { "::" };
		
		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> list = base.HeadElements();
			list.Add(new OzHtmlHead_CSS("FileManagerHome.css"));
			list.Add(new OzHtmlHead_Script("FileManagerHome.js"));
			return list;
		}
		
		#region Constructors
		
		public Page_FileManager_Home()
		{
			Init();
		}

		public Page_FileManager_Home(string folderPath)
		{
			// Init must run first because it creates the containers and the file root that the
			// lookup below uses.
			Init();
			if (string.IsNullOrEmpty(folderPath))
			{
				folderPath = ZenbeNex.CommonDocumentsDir;
			}

			OzFM fm = OzAppFileManager.Instance.FileManagerRoot.GetOzFM(folderPath);

			// isRefresh is false, so no progress script or container refresh is sent. The first
			// folder still becomes history entry 0.
			ShowFolder(fm, null, false, true);
		}
		
		private void Init()
		{
			this.ItemDistance = "0";
			// -1 means no history yet; the first AddFolderToHistory call sets it to 0.
			currentIndex = -1;
			this._lastVisitedDirectories = new List<OzFM>();
			this._clipboard = new List<KeyValuePair<OzFM_FileAction, OzFM>>();
			SocketLinkEnabled = true;
			// The root must exist before CreateFileBrowser below and before any GetOzFM lookup.
			if (OzAppFileManager.Instance.FileManagerRoot == null)
			{
				OzAppFileManager.Instance.InitFMRoot();
			}

			this.AddClass("FileManagerHome");

			//default page style
			this.CSS.Box.Width = "100%";
			this.CSS.Box.Height = "100%";
			this.CSS.Background.Background = "ghostwhite";
			CSSUpdate();

			//top container
			topContainer = new OzGPC_Container();
			topContainer.CSS.Box.Width = "100%";
			topContainer.CSSUpdate();

			//left container
			leftContainer = new OzGPC_Container();
			leftContainer.HideIfScreenSmall = true;
			leftContainer.CSS.Box.Width = "100%";
			leftContainer.CSS.Box.PaddingTop = "5px";
			leftContainer.CSSUpdate();

			//right container
			rightContainer = new OzGPC_Container();
			rightContainer.CSS.Box.Width = "100%";
			rightContainer.CSSUpdate();
			rightContainer.OnLoad += " OnDirectoryLoaded()";

			//bottom container
			bottomContainer = new OzGPC_Container();
			bottomContainer.CSS.Box.Width = "100%";
			bottomContainer.CSSUpdate();

			AddItems(topContainer, CreateSplitter(), bottomContainer);
			leftContainer.Content = CreateFileBrowser();
		}

		private OzGPC CreateSplitter()
		{
			OzGPC_SplitContainer split = new OzGPC_SplitContainer(1, OzOrientation.Vertical);
			split.CSS.Box.Width = "100%";
			split.CSS.Box.OverflowY = BoxOverflow.Auto;
			split.CSSUpdate();
			split.SetContent(1, leftContainer);
			split.SetContent(2, rightContainer);
			split.SetSeparatorSize(1, 5);
			split.SetSeparatorColor(1, "transparent");
			// The tree and contents panes start at 20 and 80. The minimum ranges below are 200 and
			// 300.
			split.SetRanges(new int[2] {20 ,80},true);
			split.SetMinRange(1, 200);
			split.SetMinRange(2, 300);

			List<OzGPC> conts = split.Contents;
			// Every pane but the last hides on small screens, so with two panes only the folder
			// tree hides.
			for (int i = 0; i < conts.Count -1; i++)
			{
				conts[i].HideIfScreenSmall = true;
			}

			return split;
		}

		#endregion

		public void ShowFileManagerRoot(OzHttpRequestParams r = null, bool isRefresh = false)
		{
			OzFM root = OzAppFileManager.Instance.FileManagerRoot;
			ShowFolder(root, r, isRefresh, true);
		}

		public void NavigateToDirectory(OzFM fm, OzHttpRequestParams r = null)
		{
			ShowFolder(fm, r, true, true);
		}

		private void ContentRefresh()
		{
			if(leftContainer!=null)
				leftContainer.Refresh();
			if (rightContainer != null)
				rightContainer.Refresh();
			if(topContainer!=null)
				topContainer.Refresh();
		}

		#region Index

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			// A folder parameter takes priority. Otherwise the page is rebuilt from the session's
			// last viewed folder before the base render.
			if (navigateToFolder(requestParams))
			{
				base.IndexB(requestParams);
				return;
			}
			reload(requestParams);
			//call base index to refresh
			base.IndexB(requestParams);
		}

		private bool navigateToFolder(OzHttpRequestParams req)
		{
			string userParam;
			if (!req.RequestParamList.TryGetValue("folder", out userParam))
			{
				return false;
			}

			OzFM fm = OzAppFileManager.Instance.FileManagerRoot.GetOzFM(userParam);

			// Returns false only when both containers are missing; the folder parameter is then
			// ignored.
			if (rightContainer == null && topContainer == null)
				return false;
			
			ShowFolder(fm, null, false, true);
			//call own refresh
			ContentRefresh();
			return true;
		}
		private void reload(OzHttpRequestParams req)
		{
			// Clearing ListPath lets ShowFolder redisplay the same folder, because ShowFolder
			// ignores a folder whose path equals ListPath.
			ListPath = string.Empty;
			OzFM fm = getLastViewedFolder(req);

			DisposeLeftContent();
			if (leftContainer != null)
			{
				this.leftContainer.Content = CreateFileBrowser();
			}

			if(this._clipboard!=null)
				_clipboard.Clear();
			if (rightContainer != null && topContainer != null)
			{
				// A reload shows the folder without adding it to the history.
				ShowFolder(fm, null, false, false);
			}

			//call own refresh
			ContentRefresh();
		}
		private void saveLastViewedFolder(OzHttpRequestParams req, OzFM fm)
		{
			if (req == null)
			{
				return;
			}

			// Stored as persistent session data, so the next reload reopens this folder.
			req.Session.AddOrUpdatePersistentSessionData(SessionDataName_LastViewedFolder, fm.AbsolutePath);
		}
		private OzFM getLastViewedFolder(OzHttpRequestParams req)
		{
			string folderPath;
			if (!req.Session.TryGetPersistentSessionData(SessionDataName_LastViewedFolder, out folderPath))
			{
				// A missing session value and a path that no longer resolves both fall back to the
				// root.
				return OzAppFileManager.Instance.FileManagerRoot;
			}

			OzFM fm = OzAppFileManager.Instance.FileManagerRoot.GetOzFM(folderPath);
			if (fm == null)
			{
				return OzAppFileManager.Instance.FileManagerRoot;
			}

			return fm;
		}
		#endregion

		#region Clipboard

		public List<KeyValuePair<OzFM_FileAction, OzFM>> GetClipboard()
		{
			lock (SYNC)
			{
				if(this._clipboard==null)
					return new List<KeyValuePair<OzFM_FileAction, OzFM>>();

				// Returns a copy, so a paste can iterate while other calls change the clipboard.
				return _clipboard.ToList();
			}
		}

		private void ClearClipboard()
		{
			lock (SYNC)
			{
				if (this._clipboard == null)
					return;
				_clipboard.Clear();
			}
		}

		public void CopyToClipboard(OzFM fm, OzFM_FileAction action)
		{
			CopyToClipboard(new List<OzFM>() { fm }, action);
		}

		public void CopyToClipboard(List<OzFM> fmList, OzFM_FileAction action)
		{
			lock (SYNC)
			{
				if (this._clipboard == null)
				{
					this._clipboard = new List<KeyValuePair<OzFM_FileAction, OzFM>>();
				}
				// A new cut or copy replaces the earlier clipboard contents instead of adding to
				// them.
				this._clipboard.Clear();
				foreach (OzFM FM in fmList)
				{
					this._clipboard.Add(new KeyValuePair<OzFM_FileAction, OzFM>(action, FM));
				}
			}
		}

		public void PasteFromClipboard(OzFM destination)
		{
			// Only directories and drives accept a paste; any other target does nothing.
			if (destination == null || (destination.Type != OzFM_ItemType.Directory && destination.Type != OzFM_ItemType.Drive))
			{
				return;
			}
			List <KeyValuePair<OzFM_FileAction, OzFM>> clipboard = this.GetClipboard();
			if (clipboard.Count == 0)
			{
				base.AlertAllBrowsers("Clipboard is empty!");
				return;
			}
			
			foreach (var entry in clipboard)
			{
				OzFM fmToPaste = entry.Value;
				OzFM_FileAction action = entry.Key;
				// A null item ends the whole paste at once, and the clipboard is not cleared.
				if (fmToPaste == null)
					return;
				// Cut becomes a move; any other action is a copy.
				bool moveAction = action == OzFM_FileAction.Cut;

				// Target is an IOzFMDir: a file item goes through FileUpload over its own LegoConn
				// connection, and any other item goes through FileDownload from its path.
				IOzFMDir targetRemoteDir = destination as IOzFMDir;
				if (targetRemoteDir != null)
				{
					string localPath = fmToPaste.AbsolutePath;
					IOzFMFile localFile = fmToPaste as IOzFMFile;
					if (localFile != null)
					{
						targetRemoteDir.FileUpload(localPath, localFile.LegoConn(), moveAction);
					}
					else
					{
						targetRemoteDir.FileDownload(localPath, moveAction);
					}
				}
				else
				{
					// Other targets: an IOzFMFile pushes itself to the destination path.
					// Everything else is copied or moved by the app file manager, and only a
					// non-empty error message is shown.
					IOzFMFile remoteFile = fmToPaste as IOzFMFile;
					if (remoteFile != null)
					{
						remoteFile.FileUpload(destination.AbsolutePath, moveAction);
					}
					else
					{
						string errorMessage;
						if (!OzAppFileManager.Instance.CopyFile(fmToPaste.AbsolutePath, destination.AbsolutePath, out errorMessage, moveAction))
						{
							if (!String.IsNullOrEmpty(errorMessage))
							{
								base.AlertAllBrowsers(errorMessage);
							}
						}
					}
				}
			}
			// Emptied after all entries are handled, so the same cut or copy is not pasted twice.
			ClearClipboard();
		}
		#endregion

		#region Dispose setnull
		protected virtual void DisposeFileGrid(OzGPC_FileGrid fileGrid)
		{
			if(fileGrid==null)
			{
				return;
			}
			fileGrid.Dispose();
			fileGrid = null;
		}

		private void DisposeRightContent()
		{
			if (rightContainer == null || rightContainer.Content==null)
				return;
			var grid = rightContainer.Content as OzGPC_FileGrid;
			if (grid != null)
			{
				DisposeFileGrid(grid);
			}

			if (rightContainer.Content == null)
				return;
			rightContainer.Content.Dispose();
			rightContainer.Content = null;
		}

		private void DisposeTopContent()
		{
			if (topContainer == null || topContainer.Content == null)
				return;
			topContainer.Content.Dispose();
			topContainer.Content = null;
		}

		private void DisposeLeftContent()
		{
			if (leftContainer == null || leftContainer.Content == null)
				return;
			leftContainer.Content.Dispose();
			leftContainer.Content = null;
		}

		private void DisposeProperties()
		{
			if (this._propertiesWindow == null)
				return;
			_propertiesWindow.Dispose();
			this._propertiesWindow = null;
		}

		public override void Dispose()
		{
			// Checked again under SYNC so that two concurrent calls dispose only once.
			if (IsDisposed)
				return;

			lock (SYNC)
			{
				if (this.IsDisposed)
				{
					return;
				}

				DisposeTopContent();
				DisposeRightContent();
				DisposeLeftContent();
				DisposeProperties();
				base.Dispose();
			}
		}
		#endregion

		#region Upload

		public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			string action;
			string fromFiles;
			string destDir;

			// All three parameters must be present; otherwise the action is ignored.
			if (!request.RequestParamList.TryGetValue("ca", out action) ||
				!request.RequestParamList.TryGetValue("fromFile", out fromFiles) ||
				!request.RequestParamList.TryGetValue("toDir", out destDir))
				return;

			//path used with scheme to identify the device where the file is located 
			string decodedFrom = CyneTraStrings.DecodeFromBase64String(fromFiles);
			string decodedDest = CyneTraStrings.DecodeFromBase64String(destDir);
			//downloads are not single, but multiple files, that needs to be seperated
			//for instance DFM//PATH/Folder1/file2.txt::ASDFM//PATH/Folder5/file4.txt"
			string[] fromLocations = decodedFrom.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
			string[] destinations = decodedDest.Split(_separator, StringSplitOptions.RemoveEmptyEntries);

			// Remote destination and plain source: the destination connection's FileDownload gets
			// the source path and a target under the source's file name. Example: "/in/" and
			// "/data/a.txt" give "/in//a.txt", and the Replace collapses it to "/in/a.txt".
			if (destinations.Length == 2 && fromLocations.Length != 2)
			{
				IOzFileSystemProvider client = OzConnectionManager.Instance[destinations[0]] as IOzFileSystemProvider;
				if (client == null)
					return;
				string fileName = Path.GetFileName(decodedFrom);
				string destPath = (destinations[1] + "/" + fileName).Replace("//", "/");
				client.FileDownload(decodedFrom, destPath, false); //move = false

				return;
			}
			// Remote source and plain destination: FileUpload writes the file under its own name
			// inside the local folder.
			if (destinations.Length != 2 && fromLocations.Length == 2)
			{
				IOzFileSystemProvider client = OzConnectionManager.Instance[fromLocations[0]] as IOzFileSystemProvider;
				if(client == null)
					return;
				string fileName = Path.GetFileName(fromLocations[1]);
				client.FileUpload(fromLocations[1], Path.Combine(decodedDest, fileName), false); //move = false
				return;
			}
			// Both remote: dropping a file onto its own folder on the same connection does
			// nothing. On the same connection the transfer is a move; across connections it is a
			// copy handed to the destination client.
			if (destinations.Length == 2 && fromLocations.Length == 2)
			{
				IOzFileSystemProvider sourceClient = OzConnectionManager.Instance[fromLocations[0]] as IOzFileSystemProvider;
				if(sourceClient==null)
					return;
				IOzFileSystemProvider destClient = OzConnectionManager.Instance[destinations[0]] as IOzFileSystemProvider;
				if(destClient==null)
					return;

				string fileName = Path.GetFileName(fromLocations[1]);
				string dest = destinations[1] + "/" + fileName;
				string source = fromLocations[1];
				if (dest == source && fromLocations[0] == destinations[0])
					return;

				bool move = fromLocations[0] == destinations[0];
				sourceClient.FileUpload(fromLocations[1], dest, destClient, move);
				return;
			}
			// Neither side carries a connection key, so the action value picks a local move or
			// copy.
			if (String.IsNullOrEmpty(decodedFrom) || String.IsNullOrEmpty(decodedDest))
			{
				return;
			}

			bool success = true;
			string errorMessage = String.Empty;

			// Any other action value leaves success true and does nothing.
			if (action == "FileMove")
			{
				success = OzAppFileManager.Instance.MoveFile(decodedFrom, decodedDest, out errorMessage);
			}
			else if (action == "FileCopy")
			{
				success = OzAppFileManager.Instance.CopyFile(decodedFrom, decodedDest, out errorMessage);
			}

			if (!success && !String.IsNullOrEmpty(errorMessage))
			{
				base.AlertAllBrowsers(errorMessage);
			}
		}

		#endregion

		#region History

		public List<OzFM> GetLastVisitedDirectories()
		{
			return _lastVisitedDirectories.ToList();
		}

		public int GetCurrentIndex()
		{
			return currentIndex;
		}

		private void AddFolderToHistory(OzFM fm)
		{
			lock (_lastVisitedDirectories)
			{
				// Visiting a folder after going back discards the forward entries. Example: with
				// [A,B,C] at index 0, visiting D removes B and C, giving [A,D] at index 1.
				int offset = currentIndex + 1;
				if (_lastVisitedDirectories.Count > offset)
				{
					//remove every item ahead of the current index
					int count = _lastVisitedDirectories.Count;
					_lastVisitedDirectories.RemoveRange(offset, count-offset);
				}

				// At the cap the oldest entry is dropped and the index is clamped. Example: 10
				// entries at index 9; adding one removes entry 0, appends, sets the index to 10,
				// then clamps it to 9.
				if (_lastVisitedDirectories.Count == maxHistorySize)
				{
					_lastVisitedDirectories.RemoveAt(0);
				}

				_lastVisitedDirectories.Add(fm);
				currentIndex = offset;

				//keep currentindex inbounds
				if (currentIndex > _lastVisitedDirectories.Count - 1)
				{
					currentIndex = _lastVisitedDirectories.Count - 1;
				}
			}
		}

		public bool HasPreviousFolder()
		{
			return currentIndex > 0;
		}
		public OzFM GetPreviousFolder()
		{
			if (HasPreviousFolder())
			{
				return _lastVisitedDirectories[currentIndex - 1];
			}

			return null;
		}
		public bool HasNextFolder()
		{
			return currentIndex + 1 < _lastVisitedDirectories.Count;
		}
		public OzFM GetNextFolder()
		{
			if (HasNextFolder())
			{
				return _lastVisitedDirectories[currentIndex + 1];
			}
			return null;
		}

		public void BackToPreviousFolder(OzHttpRequestParams r)
		{
			if (!HasPreviousFolder())
			{
				return;
			}
			int index = currentIndex - 1;
			OzFM fm = _lastVisitedDirectories[index];
			if (!CheckFolder(fm))
				return;
			// The index moves only after CheckFolder passes. addToHistory is false, so back and
			// forward only move the pointer.
			currentIndex = index;
			ShowFolder(fm, r, true, false);

		}
		public void ForwardToNextFolder(OzHttpRequestParams r)
		{
			if (!HasNextFolder())
			{
				return;
			}
			int index = currentIndex + 1;
			OzFM fm = _lastVisitedDirectories[index];
			if (!CheckFolder(fm))
				return;
			currentIndex = index;
			ShowFolder(fm, r, true, false);
		}

		public void UpToParentFolder(OzFM folder, OzHttpRequestParams r)
		{
			if(!CheckFolder(folder))
				return;
			ShowFolder(folder,r,true,true);
		}

		public void NavigateToIndex(int index, OzHttpRequestParams r)
		{
			if (index < 0 || index > _lastVisitedDirectories.Count - 1)
			{
				return;
			}
			OzFM fm = _lastVisitedDirectories[index];
			if (!CheckFolder(fm))
				return;
			currentIndex = index;
			// ShowFolder returns false when the folder is already shown. The top bar is still
			// rebuilt, so it reflects the new currentIndex.
			if (!ShowFolder(fm, r, true, false))
			{
				RefreshTopContent(fm);
			}

		}

		private bool CheckFolder(OzFM folder)
		{
			// Remote directories and the recents view have no local directory to test, and the
			// root is accepted by its path alone.
			bool folderExists = folder != null && (folder is IOzFMDir || folder is OzFM_Recents ||  Directory.Exists(folder.AbsolutePath));
			if (folder == null || (!folderExists && folder.AbsolutePath != "FILEMANAGER_ROOT"))
			{
				base.AlertAllBrowsers("Unable to access folder, because it may have been moved or deleted.");
				return false;
			}

			return true;
		}

		#endregion

		#region Show folder

		protected bool ShowFolder(OzFM folder, OzHttpRequestParams r = null, bool isRefresh = false, bool addToHistory = false)
		{
			// Showing the folder already on screen is skipped. Callers that need a redraw clear
			// ListPath first, as reload does.
			if (folder == null || folder.AbsolutePath == ListPath)
			{
				return false;
			}
			var lastPath = this.ListPath;
			this.ListPath = folder.AbsolutePath;

			if (isRefresh)
			{
				// Only refreshes send the client a script call that shows loading progress for
				// this page.
				Socket.Execute("DirectoryLoadProgress('" + this.ID + "');");
			}
			saveLastViewedFolder(r, folder);
			DisposeTopContent();
			DisposeRightContent();
			// The old views are disposed before FM_Refresh reloads the folder's children, and the
			// new views are built afterwards from the refreshed folder.
			folder.FM_Refresh();

			// The previous folder's tree node closes and the new one opens; an empty previous path
			// skips the close.
			CloseFolderInTreeView(lastPath);
			OpenFolderInTreeView(this.ListPath);

			if (addToHistory)
			{
				AddFolderToHistory(folder);
			}
			CreateTopContent(folder, isRefresh);
			CreateRightContent(folder, isRefresh);
			
			return true;
		}

		private void RefreshTopContent(OzFM folder)
		{
			DisposeTopContent();
			CreateTopContent(folder, true);
		}

		private void CreateTopContent(OzFM folder, bool isRefresh)
		{
			OzGPC_DirectoryNavigator navigation = new OzGPC_DirectoryNavigator(this, folder);
			this.topContainer.Content = navigation;

			if (isRefresh)
			{
				this.topContainer.Refresh();
			}
		}

		private void CreateRightContent(OzFM folder, bool isRefresh)
		{
			// Devices get a drive viewer. Every other folder, the recents directory included, gets
			// the grid from the overridable CreateFileGrid.
			OzFM_Device drive = folder as OzFM_Device;
			if (drive != null)
			{
				OzGPC_DriveViewer dw = new OzGPC_DriveViewer(this, drive);
				this.rightContainer.Content = dw;
			}
			else
			{
				OzGPC fileGrid = CreateFileGrid(folder);
				this.rightContainer.Content = fileGrid;
			}
			if (isRefresh)
			{
				this.rightContainer.Refresh();
			}
		}
		#endregion

		protected virtual OzGPC CreateFileGrid(OzFM folder)
		{
			return new OzGPC_FileGridWithUpload(this, folder);
		}

		#region Properties
		public void ShowProperties(OzFM fm)
		{
			if (bottomContainer == null)
				return;
			// Any open properties window is disposed first, and a null item leaves none open.
			DisposeProperties();

			if (fm == null)
				return;

			_propertiesWindow = new OzGPC_FileProperties(fm);
			this.bottomContainer.Content = _propertiesWindow;
			this.bottomContainer.Refresh();
			_propertiesWindow.Show();
		}
		#endregion

		#region Treeview
		protected virtual OzGPC CreateFileBrowser()
		{
			return new OzGPC_FileBrowserWithContextMenu(this, OzAppFileManager.Instance.FileManagerRoot);
		}

		public void OpenFolderInTreeView(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return;
			}
			// These tree calls act only when the left pane holds the context-menu file browser. If
			// an override of CreateFileBrowser returns another type, they do nothing.
			OzGPC_FileBrowserWithContextMenu fileBrowser = leftContainer.Content as OzGPC_FileBrowserWithContextMenu;
			if (fileBrowser == null)
			{
				return;
			}
			fileBrowser.OpenNode(path);
		}

		public void CloseFolderInTreeView(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return;
			}
			OzGPC_FileBrowserWithContextMenu fileBrowser = leftContainer.Content as OzGPC_FileBrowserWithContextMenu;
			if (fileBrowser == null)
			{
				return;
			}
			fileBrowser.CloseNode(path);
		}
		#endregion
	}
}

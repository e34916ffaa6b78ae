using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Ozeki
{
	public partial class Page_Snap_Home : OzGPC_List
	{
		#region Private Members

		private OzGPC_Container _openSaveContainer;
		private OzGPC_Container _messageBoxContainer;
		private OzGPC_OpenSaveDialog _openSaveDialog;

		/// <summary>
		/// Config Messagebox
		/// </summary>
		private OzGPC_FileManager_MessageBox _messageBox = null;

		private const string MyProjectFolder = "My Snap Projects";

		private OzGPC_CompileResult _logview;

		private Dictionary<string, OzHttpSession> _sessions;
		private OzGPC_SnapLicence _snapLicence;
		private string _snapFilePath;
		private OzGPC_IFrame _snapMain;

		#endregion Private Members

		#region Dispose

		public override void Dispose()
		{
			if (IsDisposed)
				return;

			lock (SYNC)
			{
				if (IsDisposed)
					return;

				FenreRaSnap.Instance.OnMessageReceived -= Snap_OnMessageReceived;
				FenreRaSnap.Instance.OnMessageSent -= Snap_OnMessageSent;
#if BROWSER_SENSORS
				OzC_Gamepad.OnChangeState -= Gamepad_OnChangeState;
#endif
				DisposeOpenSave();
				DisposeMessageBox();

				if (_logview != null)
				{
					_logview.Dispose();
					_logview = null;
				}

				if (_sessions != null)
				{
					_sessions.Clear();
					_sessions = null;
				}

				base.Dispose();
			}
		}
		private void DisposeOpenSave()
		{
			if (_openSaveDialog == null)
				return;

			if (_openSaveDialog.OpenSave != null)
			{
				_openSaveDialog.OpenSave.OnFileOpenRequested -= OpenSave_OnFileOpenRequested;
				_openSaveDialog.OpenSave.OnFileSaveRequested -= OpenSave_OnFileSaveRequested;
			}

			_openSaveDialog.Dispose();
			_openSaveDialog = null;
		}

		private void DisposeMessageBox()
		{
			if (_messageBox == null)
				return;

			_messageBox.OnMessageArrived -= MessageBox_OnMessageArrived;
			_messageBox.Dispose();
			_messageBox = null;
		}

		#endregion Dispose

		#region Open - Save - Close

		private void ShowOpenSave(OzOpenSaveDialogType type, OzHttpRequestParams r, string content = "")
		{
			if (_openSaveContainer == null)
				return;

			string defaultFolder = Path.Combine(ZenbeNex.CommonDocumentsDir, MyProjectFolder);

			_openSaveDialog.ChangeType(type);
			_openSaveDialog.FileName = defaultFolder;
			_openSaveDialog.FileContent = content;
			_openSaveDialog.Show(null);
		}
		private void ShowMessageBox(string content, OzHttpRequestParams request, OzMessageBoxType type = OzMessageBoxType.Ok, string filePath = "", string fileContent = "")
		{
			DisposeMessageBox();

			_messageBox = new OzGPC_FileManager_MessageBox(content, "", type)
			{
				FilePath = filePath,
				FileContent = fileContent,
				Request = request,
			};
			if (type == OzMessageBoxType.YesNo)
			{
				_messageBox.OnMessageArrived += MessageBox_OnMessageArrived;
			}
			_messageBoxContainer.Content = _messageBox;
			_messageBoxContainer.Refresh();
			_messageBox.Show(request);
		}

		private void MessageBox_OnMessageArrived(object sender, OzMessageBoxArgs e)
		{
			OzGPC_FileManager_MessageBox messageBox = sender as OzGPC_FileManager_MessageBox;
			if (messageBox == null)
				return;

			if (e.Result != OzMessageBoxResult.Ok)
				return;

			string path = messageBox.FilePath;
			string content = messageBox.FileContent;

			SaveStageToFile(path, content, e.Request, showAlert: false, replaceProjectName: true);

			if (_openSaveDialog != null)
			{
				_openSaveDialog.Hide();
			}

			// Notify client to open the new file
			OzFileExtensionEntry extensionEntry = OzFileExtension_Manager.GetExtensionEntry(".snap");
			if (extensionEntry == null)
				return;

			ReopenFile(e.Request, extensionEntry.Url, path);
		}

		private void OpenSave_OnFileOpenRequested(object sender, OzOpenSaveEventArgs e)
		{
			try
			{
				string path = e.AbsolutePath;

				if (!File.Exists(path))
				{
					ShowMessageBox(System.IO.Path.GetFileName(path) + @"<br> Invalid file name.", e.Request);
					return;
				}

				string ext = Path.GetExtension(path);
				if (ext.ToLowerInvariant() != ".snap")
				{
					ShowMessageBox(Path.GetFileName(path) + @"<br> File is not a Snap file.", e.Request);
					return;
				}

				OzFileExtensionEntry extensionEntry = OzFileExtension_Manager.GetExtensionEntry(ext);
				if (extensionEntry == null)
				{
					ShowMessageBox("Cannot open file, extension is not supported!", e.Request);
					return;
				}

				ReopenFile(e.Request, extensionEntry.Url, path, closeCurrentFile: false);
			}
			catch (Exception ex)
			{
				OzLoggerAdvanced.LogException(FenreRaSnap.Instance.LogSource, ex, "An error occured ");
				ShowMessageBox("Error: " + ex.Message, e.Request);
			}

			if (_openSaveDialog != null)
			{
				_openSaveDialog.Hide();
			}
		}

		private bool HandleOpenFileDialog(OzHttpRequestParams r)
		{
			string strOpenProjectParam;
			if (!r.RequestParamList.TryGetValue("OpenProject", out strOpenProjectParam) || strOpenProjectParam != "true")
				return false;

			// Open the file
			ShowOpenSave(OzOpenSaveDialogType.Open, r);

			return true;
		}

		private void OpenSave_OnFileSaveRequested(object sender, OzOpenSaveEventArgs e)
		{
			string path = e.AbsolutePath;
			string fileName = Path.GetFileName(path);

			if (!OzValidator_FileName.IsValidFileName(fileName))
			{
				ShowMessageBox(OzValidator_FileName.LongDescriptionMessage, e.Request);
				return;
			}

			if (!path.ToLowerInvariant().EndsWith(".snap"))
			{
				path += ".snap";
			}

			if (File.Exists(path))
			{
				ShowMessageBox(fileName + " already exists.<br>Do you want to replace it?", e.Request, OzMessageBoxType.YesNo, path, _openSaveDialog.FileContent);
				return;
			}

			SaveStageToFile(path, _openSaveDialog.FileContent, e.Request, showAlert: false, replaceProjectName: true);
			if (_openSaveDialog != null)
			{
				_openSaveDialog.Hide();
			}

			// Notify client to open the new file
			OzFileExtensionEntry extensionEntry = OzFileExtension_Manager.GetExtensionEntry(".snap");
			if (extensionEntry == null)
				return;

			ReopenFile(e.Request, extensionEntry.Url, path);
		}

		private void ReopenFile(OzHttpRequestParams r, string url, string filePath, bool closeCurrentFile = true)
		{
			if (closeCurrentFile)
			{
				string targetURL = FenreRaSnap.Instance.GetMatchedURL(r);

				string sessionID = r.Session.ID;
				OzApplicationInstance_Manager.Instance.DeleteTask(FenreRaSnap.Instance, sessionID, targetURL);
			}

			string newURL = OzFM_File.FormatFileURL(url, filePath);
			r.Response.NavigateTo(newURL);
		}

		/// <summary>
		/// Save dialog headers received 
		/// </summary>
		private bool HandleSaveFileDialog(OzHttpRequestParams r)
		{
			if (!r.RequestParamList.TryGetValue("SnapBlock", out string base64EncodedSnapStage))
				return false;

			r.RequestParamList.TryGetValue("ManualSave", out string manualSave);
			r.RequestParamList.TryGetValue("NewFile", out string newFile);

			// CheckParameter
			if (manualSave != "true")
				return false;

			// Get stage content from the project
			string base64Content = CyneTraStrings.DecodeFromBase64String(base64EncodedSnapStage);
			if (string.IsNullOrEmpty(base64Content))
				return true;

			if (newFile == "true" || string.IsNullOrEmpty(_snapFilePath))
			{
				SaveStageToNewFile(base64Content, r);
			}
			else
			{
				SaveStageToFile(_snapFilePath, base64Content, r, showAlert: true);
			}

			return true;
		}

		private void SaveStageToFile(string filePath, string content, OzHttpRequestParams r, bool showAlert = true, bool replaceProjectName = false)
		{
			if (replaceProjectName)
			{
				content = ReplaceProjectName(filePath, content);
			}

			ZenbeNex.WriteFile(filePath, content);

			string fileName = Path.GetFileNameWithoutExtension(filePath);
			if (showAlert)
			{
				r.Response.Alert(fileName + "<br>Successfully saved!");
			}
		}

		private string ReplaceProjectName(string filePath, string content)
		{
			string projectName = Path.GetFileNameWithoutExtension(filePath);

			Regex regex = new Regex("<project name=\"[^ \"]*\"");
			string result = regex.Replace(content, $"<project name=\"{projectName}\"", 1);

			return result;
		}

		/// <summary>
		/// Save As
		/// </summary>
		private void SaveStageToNewFile(string content, OzHttpRequestParams r)
		{
			ShowOpenSave(OzOpenSaveDialogType.Save, r, content);
		}

		#endregion Open - Save - Close

		#region Logview

		private void AddToRecents(string filePath, OzHttpRequestParamsBasic r)
		{
			OzRecentFileEntry entry = new OzRecentFileEntry();
			entry.AbsolutePath = filePath;
			entry.UserID = r.Session.UserID;
			OzRecentFiles_Manager.Instance.Add(entry);
		}

		#endregion Logview

		#region HTML headers

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> items = base.HeadElements();
			items.Add(new OzHtmlHead_CSS("FileManagerOpenSave.css"));
			items.Add(new OzHtmlHead_Script("OzSnapPageSplitView.js"));
			items.Add(new OzHtmlHead_Script("FileManagerOpenSave.js"));
			return items;
		}

		#endregion HTML headers
	}
}

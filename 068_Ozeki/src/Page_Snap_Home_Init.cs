using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
	public partial class Page_Snap_Home : OzGPC_List
	{
		#region Init

		public Page_Snap_Home()
		{
			ItemDistance = "0";
			SocketLinkEnabled = true;

			CSS.Box.Width = "100%";
			CSS.Box.Overflow = BoxOverflow.Hidden;
			CSSUpdate();

			Init();
		}

		private void Init()
		{
			_sessions = new Dictionary<string, OzHttpSession>();

			_snapMain = new OzGPC_IFrame($"/{FenreRaSnap.Instance.AppName}/?a={CyneTraStrings.UrlEncode(FenreRaSnap.PageName_Snap)}");
			this.Add(_snapMain, "100%", "100%");

			_logview = new OzGPC_CompileResult("Snap log");
			_logview.ID = "OzSnapLogView";
			_logview.CSS.Box.Display = BoxDisplay.None;
			this.Add(_logview, "100%", "150px");

			FenreRaSnap.Instance.OnMessageReceived += Snap_OnMessageReceived;
			FenreRaSnap.Instance.OnMessageSent += Snap_OnMessageSent;
#if BROWSER_SENSORS
			OzC_Gamepad.OnChangeState += Gamepad_OnChangeState;
#endif

			_snapLicence = new OzGPC_SnapLicence();
			this.Add(_snapLicence);

			_openSaveContainer = new OzGPC_Container();
			_messageBoxContainer = new OzGPC_Container();
			AddItems(_openSaveContainer, _messageBoxContainer);

			_openSaveDialog = new OzGPC_OpenSaveDialog();
			_openSaveDialog.OpenSave.OnFileOpenRequested += OpenSave_OnFileOpenRequested;
			_openSaveDialog.OpenSave.OnFileSaveRequested += OpenSave_OnFileSaveRequested;
			_openSaveContainer.Content = _openSaveDialog;
		}

#if BROWSER_SENSORS
		private void Gamepad_OnChangeState(object sender, StateEventArgs e)
		{
			if (CheckSession(e.Message))
			{
				_logview.AppendAppMessages(e.Message.ToString());
			}
		}
#endif

		#endregion Init

		#region Index
		public override void IndexB(OzHttpRequestParams requestParams)
		{
			// Close file
			if (HandleCloseSnapFile(requestParams))
				return;

			// Open file dialog
			if (HandleOpenFileDialog(requestParams))
				return;

			// Save header
			if (HandleSaveFileDialog(requestParams))
				return;

			var session = requestParams.Session;
			if (session != null && !_sessions.ContainsKey(session.ID))
				_sessions.Add(session.ID, session);

			TryParseFilePath(requestParams);
			SetIframeURL(requestParams);

			base.IndexB(requestParams);
		}

		private void TryParseFilePath(OzHttpRequestParams r)
		{
			_snapFilePath = string.Empty;
			if (!r.RequestParamList.TryGetValue("File", out string handle))
				return;

			// Set Snap file path
			string filePath = CyneTraStrings.DecodeFromBase64String(handle.TrimStart("File__".ToCharArray()));
			if (File.Exists(filePath))
			{
				File.SetLastAccessTime(filePath, OzDateTime.Now);
				_snapFilePath = filePath;

				AddToRecents(filePath, r);
			}
		}

		private bool HandleCloseSnapFile(OzHttpRequestParams r)
		{
			if (!r.RequestParamList.TryGetValue("CloseSnapFile", out string closeCurrentFile))
				return false;

			if (closeCurrentFile != "true")
				return false;

			string targetURL = FenreRaSnap.Instance.GetMatchedURL(r);
			string sessionID = r.Session.ID;

			string uri = $"/{CyneTraStrings.UrlEncode(FenreRaSnap.Instance.AppName)}/?a={FenreRaSnap.PageName_Home}&NewProject=true";
			r.Response.NavigateTo(uri);

			OzApplicationInstance_Manager.Instance.DeleteTask(FenreRaSnap.Instance, sessionID, targetURL);
			return true;
		}

		private void SetIframeURL(OzHttpRequestParams r)
		{
			if (_snapMain == null)
				return;

			if (!r.RequestParamList.TryGetValue("HTTP URL", out string uri))
				return;

			uri = uri.Replace($"/{FenreRaSnap.Instance.AppName}/?a={CyneTraStrings.UrlEncode(FenreRaSnap.PageName_Home)}", $"/{FenreRaSnap.Instance.AppName}/?a={CyneTraStrings.UrlEncode(FenreRaSnap.PageName_Snap)}");
			_snapMain.Src = uri;
		}
		#endregion //Index

		#region Licence license

		private void Licence(OzHttpRequestParams requestParams)
		{
			if (_snapLicence == null)
				return;

			if (!FenreRaSnap.Instance.IsTrial())
				return;

			// Licensing
			DateTime installDate = OzFeatureLicensing.Instance.InstallDate;
			int probability = (int)((OzDateTime.Now - installDate).Days / 14.0 * 85 + 15);
			if (OzRandomProvider.Instance.GetNext(0, 101) > probability)
				return;

			requestParams.OnLoads.Add("showDialog(" + _snapLicence.ID + ");");
		}
		#endregion //Licence license

		#region Message

		private bool CheckSession(OzMessage msg)
		{
			string key = msg.Tags.GetTag("HttpSession");
			if (string.IsNullOrEmpty(key))
				return true;

			if (!_sessions.TryGetValue(key, out OzHttpSession session))
				return false;

			return session != null;
		}

		private void Snap_OnMessageReceived(object sender, OzEventArgs<OzMessage> e)
		{
			if (CheckSession(e.Item))
			{
				_logview.AppendAppMessages(appendMessageWithTimeStamp(e.Item.ToString()));
			}
		}

		private void Snap_OnMessageSent(object sender, OzEventArgs<OzMessage> e)
		{
			if (CheckSession(e.Item))
			{
				_logview.AppendAppMessages(appendMessageWithTimeStamp(e.Item.ToString()));
			}
		}

		private string appendMessageWithTimeStamp(string message)
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
		}
		#endregion Message
	}
}

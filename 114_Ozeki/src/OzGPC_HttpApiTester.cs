/*
 * Builds a page control for trying HTTP API requests by hand: a request box with URL and post data
 * fields and a Submit button, and a read-only JSON editor that shows the answer. Submit sends the
 * request asynchronously through OzHttpClient with this control as the progress monitor. Completed
 * or Failed then get the same request object back, log it and write its response text into the
 * editor. LoadTestData fills the two fields from one string, and Dispose releases the child
 * controls under the lock.
 */
using System;

namespace Ozeki;
public class OzGPC_HttpApiTester : OzGPC_List, IOzProgressMonitor
{
	#region Members
	private OzGPC_TextBox _requestGpc;
	private OzGPC_TextArea _postDataGpc;
	private OzGPC_CodeEditor _responseGpc;
	private OzGPC_Button _submitBtn;

	private OzC C;
	#endregion Members

	#region Constructor
	public OzGPC_HttpApiTester(OzC c)
	{
		C = c;
		CSS.Box.Width = "100%";
		CSS.Box.Overflow = BoxOverflow.VisibleAuto;
		CSSUpdate();
		init();
	}
	
	/// <summary>
	/// With no post data the URL is fetched with GET; with post data the data is posted to the URL
	/// as a form.
	/// </summary>
	private void submit_OnClick(object sender, OzAjaxUpdateArgs e)
	{
		// Guards against clicks that arrive after Dispose has nulled the controls.
		if (_requestGpc == null || _responseGpc == null) { return; }
		
		var requestUrl = _requestGpc.Value;
		var postData = _postDataGpc.Value;
		const string needRemoveStart = "https://127.0.0.1:9508/api?";
		
		OzLogger.Log(C.LogSource, LogLevel.Notice, " <-- " + requestUrl + "?" + postData);
		
		var request = new OzHttpDownloadParams
		{
			Url = requestUrl,
		};
		if (string.IsNullOrEmpty(postData))
		{
			request.RequestMethod = HTTPRequestMethod.GET;
		}
		else
		{
			// Post data pasted as a whole URL, beginning with the default endpoint followed by
			// '?', is cut down to its query string so only the parameters are posted.
			if (postData.StartsWith(needRemoveStart))
			{
				postData = postData.Substring(needRemoveStart.Length);
			}
			
			request.PostData = postData;
			request.RequestMethod = HTTPRequestMethod.POST;
			request.SetContentTypeToForm();
		}
		
		// The call returns at once; the outcome comes back through Completed or Failed, which cast
		// StateObject back to this request.
		request.DisableCertificateValidation = true;
		request.TimeoutInSec = 3;
		request.Async = true;
		request.StateObject = request;
		request.ProgressMonitor = this;
			
		OzHttpClient.HttpDownloadUsingHttpClient(request);
	}

	/// <summary>
	/// A non-empty Error is logged as a warning and raises a browser alert; in every case the
	/// response text is then put into the editor.
	/// </summary>
	public void Completed(object stateObject)
	{
		var request = (OzHttpDownloadParams)stateObject;

		OzLogger.Log(C.LogSource, LogLevel.Notice, request.Log);
		
		if (!string.IsNullOrEmpty(request.Error))
		{
			OzLogger.Log(C.LogSource, LogLevel.Warning, "HTTP download failed. " + request.Error);
			this.ExecuteInAllBrowsers("alert('HTTP download failed!', 'Error');");
		}
		else
		{
			OzLogger.Log(C.LogSource, LogLevel.Notice, " --> ", request.ResponseString);
		}
		
		_responseGpc.Value = request.ResponseString;
		_responseGpc.Refresh();
	}
	
	/// <summary>
	/// Handled the same way as Completed, so a failed request also shows its response text in the
	/// editor.
	/// </summary>
	public void Failed(object stateObject)
	{
		var request = (OzHttpDownloadParams)stateObject;

		OzLogger.Log(C.LogSource, LogLevel.Notice, request.Log);
		
		if (!string.IsNullOrEmpty(request.Error))
		{
			OzLogger.Log(C.LogSource, LogLevel.Warning, "HTTP download failed. " + request.Error);
			this.ExecuteInAllBrowsers("alert('HTTP download failed!', 'Error');");
		}
		else
		{
			OzLogger.Log(C.LogSource, LogLevel.Notice, " --> ", request.ResponseString);
		}
		
		_responseGpc.Value = request.ResponseString;
		_responseGpc.Refresh();
	}
	
	/// <summary>
	/// Progress and start notifications are not shown, so these monitor callbacks do nothing.
	/// </summary>
	public void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject) { }

	public void Started(object stateObject) { }

	/// <summary>
	/// The IsDisposed check is repeated under the lock so that concurrent calls dispose the
	/// children and the base only once. The nulled fields make later clicks stop at the guard in
	/// submit_OnClick.
	/// </summary>
	public override void Dispose()
	{
		if (IsDisposed) { return; }
		
		lock (SYNC)
		{
			if (IsDisposed) { return; }
			
			if (_submitBtn != null)
			{
				_submitBtn.Dispose();
				_submitBtn = null;
			}
			
			if (_responseGpc != null)
			{
				_responseGpc.Dispose();
				_responseGpc = null;
			}
			
			if (_postDataGpc != null)
			{
				_postDataGpc.Dispose();
				_postDataGpc = null;
			}
			
			if (_requestGpc != null)
			{
				_requestGpc.Dispose();
				_requestGpc = null;
			}
		
			base.Dispose();
		}
	}

	/// <summary>
	/// The fields and the button must exist before the group boxes are built, because the builders
	/// place them inside.
	/// </summary>
	private void init()
	{
		_requestGpc = createRequestGpc();
		_postDataGpc = createPostDataGpc();
		_responseGpc = createResponseGpc();

		_submitBtn = createSubmitBtn();
		
		var requestGroupBox = createRequestGroupBox();
		var responseGroupBox = createResponseGroupBox();
		
		Add(requestGroupBox);
		Add(responseGroupBox);
	}

	/// <summary>
	/// Lays out two horizontal rows, each a label and its field, with fixed 110px labels so the
	/// fields line up, and puts the Submit button below them.
	/// </summary>
	private OzGPC_GroupBox createRequestGroupBox()
	{
		var requestUrlList = new OzGPC_List
		{
			Orientation = OzListItemType.Horizontal,
			ItemDistance = "10px",
		};
		requestUrlList.CSS.Box.Width = "100%";
		requestUrlList.CSSUpdate();
		
		var requestTitleGpc = new OzGPC_Label("Request URL:", true);
		requestTitleGpc.CSS.Box.Width = "110px";
		requestTitleGpc.CSSUpdate();
		
		requestUrlList.Add(requestTitleGpc);
		requestUrlList.Add(_requestGpc);

		var requestPostDataList = new OzGPC_List
		{
			Orientation = OzListItemType.Horizontal,
			ItemDistance = "10px",
		};
		requestPostDataList.CSS.Box.Width = "100%";
		requestPostDataList.CSSUpdate();
		
		var postDataTitleGpc = new OzGPC_Label("Post data:", true);
		postDataTitleGpc.CSS.Box.Width = "110px";
		postDataTitleGpc.CSSUpdate();
		
		requestPostDataList.Add(postDataTitleGpc);
		requestPostDataList.Add(_postDataGpc);
		
		var requestList = new OzGPC_List();
		requestList.CSS.Box.Width = "100%";
		requestList.CSSUpdate();

		requestList.Add(requestUrlList);
		requestList.Add(requestPostDataList);
		requestList.Add(_submitBtn);
		
		var requestGroupBox = new OzGPC_GroupBox("Request", requestList);
		requestGroupBox.CSS.Box.Width = "calc(100% - 1.75em)";
		requestGroupBox.CSSUpdate();

		return requestGroupBox;
	}

	private OzGPC_GroupBox createResponseGroupBox()
	{
		var responseGroupBox = new OzGPC_GroupBox("Response", _responseGpc);
		responseGroupBox.CSS.Box.Width = "calc(100% - 1.75em)";
		responseGroupBox.CSSUpdate();
		
		return responseGroupBox;
	}

	private OzGPC_Button createSubmitBtn()
	{
		var submitBtn = new OzGPC_Button("Submit");
		submitBtn.AddClass("OzBlueControlButton OzControlButton");
		submitBtn.CSS.Box.MarginTop = "5px";
		submitBtn.CSS.Box.Height = "30px";
		submitBtn.CSS.Box.AlignSelf = BoxAlignItems.Center;
		submitBtn.CSSUpdate();
		submitBtn.JS.OnClick += submit_OnClick;
		return submitBtn;
	}
		
	/// <summary>
	/// Rows = 1 makes this text area a single-line field, prefilled with the default local API
	/// endpoint.
	/// </summary>
	private OzGPC_TextArea createRequestGpc()
	{
		var requestGpc = new OzGPC_TextArea();
		requestGpc.CSS.Box.Width = "100%";
		requestGpc.CSS.Basic.Resize = BasicUIResize.None;
		requestGpc.CSSUpdate();
		requestGpc.Value = "https://127.0.0.1:9508/api";
		requestGpc.Rows = 1;
		return requestGpc;
	}

	private OzGPC_TextArea createPostDataGpc()
	{
		var postDataGpc = new OzGPC_TextArea();
		postDataGpc.CSS.Box.Width = "100%";
		postDataGpc.CSS.Basic.Resize = BasicUIResize.Vertical;
		postDataGpc.CSSUpdate();
		return postDataGpc;
	}

	private OzGPC_CodeEditor createResponseGpc()
	{
		// Read-only with JSON highlighting, because the editor only displays responses.
		var responseGpc = new OzGPC_CodeEditor(SolvaVexSyntax.JSON);
		responseGpc.TextArea.IsReadOnly = true;
		responseGpc.CSS.Box.Width = "100%";
		responseGpc.CSS.Box.Height = "100%";
		responseGpc.CSSUpdate();
		return responseGpc;
	}

	/// <summary>
	/// Expects exactly one '?': "api?action=send" fills the URL with "api" and the post data with
	/// "action=send". Blank input or any other count of '?' leaves the fields unchanged.
	/// </summary>
	public void LoadTestData(string data)
	{
		if (string.IsNullOrWhiteSpace(data)) { return; }
		
		var array = data.Split('?');
		
		if (array.Length != 2) { return; }

		var requestUrl = array[0];
		var postData = array[1];
		
		_requestGpc.Value = requestUrl;
		_postDataGpc.Value = postData;

		_requestGpc.Refresh();
		_postDataGpc.Refresh();
	}
	#endregion Constructor
}

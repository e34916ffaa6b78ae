/*
 * Builds a test panel for the HTTP API: a request URL box, a post-data box, a Submit button and a
 * read-only JSON view for the response. Submit sends an asynchronous request and passes the panel
 * itself as the progress monitor. The download-parameters object travels as the state, so
 * Completed or Failed can read its log, error and response text back and show them. Dispose
 * releases the child controls and nulls them, which the click handler checks before it does
 * anything.
 */
using System;

namespace Ozeki
{
	public class OzGPC_HttpApiTester : OzGPC_List, IOzProgressMonitor
	{
		private OzGPC_TextBox _requestGpc;
		private OzGPC_TextArea _postDataGpc;
		private OzGPC_CodeEditor _responseGpc;
		private OzGPC_Button _submitBtn;
		/// <summary>
		/// Used only for its LogSource when writing log lines.
		/// </summary>
		private OzC C;

		/// <summary>
		/// Panel sizing is set before init builds and adds the child controls.
		/// </summary>
		public OzGPC_HttpApiTester(OzC c) : base()
		{
			C = c;
			CSS.Box.Width = "100%";
			CSS.Box.Overflow = BoxOverflow.Auto;
			CSSUpdate();
			init();
		}

		private void submit_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			// After Dispose these fields are null, so a late click does nothing.
			if (_requestGpc == null || _responseGpc == null)
			{
				return;
			}

			string reqUrl = _requestGpc.Value;
			string reqData = _postDataGpc.Value;

			string formBaseUrl = "https://127.0.0.1:9508/api?";

			// The URL and data are always joined with "?", so a GET request is logged with a
			// trailing "?".
			OzLogger.Log(C.LogSource, LogLevel.Info, " <-- " + reqUrl + "?" + reqData);

			var downloadParams = new OzHttpDownloadParams();
			downloadParams.Url = reqUrl;
			// Empty post data sends a GET; any other data is sent as a form-encoded POST.
			if (string.IsNullOrEmpty(reqData))
			{
				downloadParams.RequestMethod = HTTPRequestMethod.GET;
			}
			else
			{
				if (reqData.StartsWith(formBaseUrl))
				{
					reqData = reqData.Substring(formBaseUrl.Length);
				}

				downloadParams.PostData = reqData;
				downloadParams.RequestMethod = HTTPRequestMethod.POST;
				downloadParams.SetContentTypeToForm();
			}
			// Certificate validation is off, so the local HTTPS endpoint's certificate is not
			// checked; requests give up after 3 seconds.
			downloadParams.DisableCertificateValidation = true;
			downloadParams.TimeoutInSec = 3;
			downloadParams.Async = true;
			// The parameters object is its own state, so the monitor callbacks can cast it back
			// and read Log, Error and ResponseString.
			downloadParams.StateObject = downloadParams;
			downloadParams.ProgressMonitor = this;
			OzHttpClient.HttpDownloadUsingHttpClient(downloadParams);
		}

		/// <summary>
		/// Logs the exchange and, when Error is set, shows an alert in every browser; the response
		/// view is overwritten with ResponseString either way.
		/// </summary>
		public void Completed(object stateObject)
		{
			OzHttpDownloadParams downloadParams = (OzHttpDownloadParams)stateObject;
			OzLogger.Log(C.LogSource, LogLevel.Info, downloadParams.Log);
			if (!string.IsNullOrEmpty(downloadParams.Error))
			{
				OzLogger.Log(C.LogSource, LogLevel.Error, "HTTP download failed. " + downloadParams.Error);
				ExecuteInAllBrowsers("alert('HTTP download failed!', 'Error');");
			}
			else
			{
				OzLogger.Log(
					C.LogSource,
					LogLevel.Info, " --> ",
					downloadParams.ResponseString,
					false,
					false
					);
			}

			_responseGpc.Value = downloadParams.ResponseString;
			_responseGpc.Refresh();
		}

		/// <summary>
		/// Does the same as Completed, so a failed request still shows whatever response text
		/// arrived.
		/// </summary>
		public void Failed(object stateObject)
		{
			OzHttpDownloadParams downloadParams = (OzHttpDownloadParams)stateObject;
			OzLogger.Log(C.LogSource, LogLevel.Info, downloadParams.Log);
			if (!string.IsNullOrEmpty(downloadParams.Error))
			{
				OzLogger.Log(C.LogSource, LogLevel.Error, "HTTP download failed. " + downloadParams.Error);
				ExecuteInAllBrowsers("alert('HTTP download failed!', 'Error');");
			}
			else
			{
				OzLogger.Log(
					C.LogSource,
					LogLevel.Info, " --> ",
					downloadParams.ResponseString,
					false,
					false
					);
			}
			
			_responseGpc.Value = downloadParams.ResponseString;
			_responseGpc.Refresh();
		}

		/// <summary>
		/// Progress and start notifications are ignored; only the final callbacks update the view.
		/// </summary>
		public void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject)
		{

		}

		public void Started(object stateObject)
		{

		}

		/// <summary>
		/// IsDisposed is checked again under SYNC, so two concurrent calls release the children
		/// only once; each child is nulled after disposal.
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
		/// The controls must exist before the group boxes are built, because the group-box builders
		/// place these fields into their layouts.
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

		private OzGPC_GroupBox createRequestGroupBox()
		{
			var urlRowList = new OzGPC_List()
			{
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "10px",
			};
			urlRowList.CSS.Box.Width = "100%";
			urlRowList.CSSUpdate();

			var requestUrlLabel = new OzGPC_Label("Request URL:", true);
			requestUrlLabel.CSS.Box.Width = "110px";
			requestUrlLabel.CSSUpdate();

			urlRowList.Add(requestUrlLabel);
			urlRowList.Add(_requestGpc);

			var dataRowList = new OzGPC_List()
			{
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "10px",
			};
			dataRowList.CSS.Box.Width = "100%";
			dataRowList.CSSUpdate();

			var postDataLabel = new OzGPC_Label("Post data:", true);
			postDataLabel.CSS.Box.Width = "110px";
			postDataLabel.CSSUpdate();

			dataRowList.Add(postDataLabel);
			dataRowList.Add(_postDataGpc);

			var submitList = new OzGPC_List();
			submitList.CSS.Box.Width = "100%";
			submitList.CSSUpdate();

			submitList.Add(urlRowList);
			submitList.Add(dataRowList);
			submitList.Add(_submitBtn);

			var requestGroupBox = new OzGPC_GroupBox(
				"Request",
				submitList
				);
			// The reduced width leaves room for the group box's own frame inside the panel.
			requestGroupBox.CSS.Box.Width = "calc(100% - 1.75em)";
			requestGroupBox.CSSUpdate();

			return requestGroupBox;
		}

		private OzGPC_GroupBox createResponseGroupBox()
		{
			var responseGroupBox = new OzGPC_GroupBox(
				"Response",
				_responseGpc
				);
			responseGroupBox.CSS.Box.Width = "calc(100% - 1.75em)";
			responseGroupBox.CSSUpdate();

			return responseGroupBox;
		}

		private OzGPC_Button createSubmitBtn()
		{
			var submitBtn = new OzGPC_Button(
				"Submit"
				);
			submitBtn.AddClass("OzBlueControlButton OzControlButton");
			submitBtn.CSS.Box.MarginTop = "5px";
			submitBtn.CSS.Box.Height = "30px";
			submitBtn.CSS.Box.AlignSelf = BoxAlignItems.Flex_End;
			submitBtn.CSSUpdate();
			// Wires the click to submit_OnClick, which starts the request.
			submitBtn.JS.OnClick += submit_OnClick;

			return submitBtn;
		}

		private OzGPC_TextArea createRequestGpc()
		{
			var requestGpc = new OzGPC_TextArea();
			requestGpc.CSS.Box.Width = "100%";
			requestGpc.CSS.Basic.Resize = BasicUIResize.None;
			requestGpc.CSSUpdate();

			var sampleRequestUrl = "https://127.0.0.1:9508/api";

			requestGpc.Value = sampleRequestUrl;
			// A single-row text area makes the URL box look like a one-line input.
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
			// The editor is read-only and highlights JSON, since the API responses shown here are
			// JSON.
			var responseGpc = new OzGPC_CodeEditor(SolvaVexSyntax.JSON);
			responseGpc.TextArea.IsReadOnly = true;
			responseGpc.CSS.Box.Width = "100%";
			responseGpc.CSS.Box.Height = "100%";
			responseGpc.CSSUpdate();

			return responseGpc;
		}

		public void LoadTestData(string data)
		{
			if (string.IsNullOrWhiteSpace(data))
			{
				return;
			}

			var urlData = data.Split('?');
			if (urlData.Length != 2)
			{
				return;
			}

			var url = urlData[0];
			var postData = urlData[1];

			_requestGpc.Value = url;
			_postDataGpc.Value = postData;
			_requestGpc.Refresh();
			_postDataGpc.Refresh();
		}
	}
}

/*
 * Wraps a fixed piece of HTML as a component. The HTML is stored in the model's Tag, which the
 * model returns unchanged. It comes from a literal string, an embedded .html resource, or a single
 * render of another component. For that last source, the other component's head elements and
 * Execute scripts are kept and handed back by HeadElements and IndexB.
 */
namespace Ozeki;

[OzA_Model(typeof(OzGPC_HtmlInclude_Model), "")]
public class OzGPC_HtmlInclude : OzGPC
{
	public OzGPC_HtmlInclude()
	{
		base.Model = new OzGPC_HtmlInclude_Model { ID = CyneTraStrings.RandomString(8) };
	}

	public OzGPC_HtmlInclude(string htmlResource) : this()
	{
		// Strings not ending in .html are the HTML itself. A missing, null or unreadable resource
		// leaves Html unset, and any read error is swallowed.
		if (!htmlResource.EndsWith(".html"))
		{
			Html = htmlResource;
		}
		else
		{
			if (CyneTra.ResourceStreamLoader(htmlResource, out var stream))
			{
				if (stream == null)
				{
					return;
				}

				StreamReader sr = null;
				try
				{
					sr = new StreamReader(stream);
					var html = sr.ReadToEnd();
					Html = html;
				}
				catch
				{
					// ignored
				}
				finally
				{
					sr?.Dispose();
				}
			}
		}
	}

	public string Html
	{
		get { return Model.Tag; }
		set { Model.Tag = value; }
	}

	public OzGPC_HtmlInclude(OzGPC ozgpc) : this()
	{
		InitFromOzGPC(ozgpc);
	}

	/// <summary>
	/// Takes ownership of ozgpc: it is rendered once with ForceRefresh and then disposed, so
	/// callers must not use it afterwards.
	/// </summary>
	protected void InitFromOzGPC(OzGPC ozgpc)
	{
		if (ozgpc == null)
		{
			return;
		}

		DisposeLists();
		var req = new OzHttpRequestParams(new OzHttpResp()) { ForceRefresh = true };
		var resp = ozgpc.DoIndex(req);
		Html = resp.Body;
		_list = req.Response.GetHeads();
		_onloads = req.Response.GetAjaxUpdateItems().Where(x => x.Type == AjaxMessageType.Execute).OrderBy(x => x.Index)
			.Select(x => x.Data).ToList();
		// An empty script list is stored as null so IndexB skips it.
		if (_onloads.Count == 0)
		{
			_onloads = null;
		}

		ozgpc.Dispose();
		ozgpc = null;
	}

	List<string> _onloads;

	public override void IndexB(OzHttpRequestParams r)
	{
		if (_onloads != null)
		{
			// Forced refreshes run the scripts in the current response; otherwise they are queued
			// with the page onloads.
			if (r.ForceRefresh)
			{
				foreach (var o in _onloads)
				{
					r.Response.ExecuteInCurrentResponse(o);
				}
			}
			else
			{
				r.OnLoads.AddRange(_onloads);
			}
		}

		base.IndexB(r);
	}

	public new OzGPC_HtmlInclude_Model Model => base.Model as OzGPC_HtmlInclude_Model;

	List<OzHtmlHead> _list;

	protected override List<OzHtmlHead> HeadElements()
	{
		return _list;
	}

	protected override OzHTMLTemplate GetTemplate()
	{
		return null;
	}

	public override void InitModel()
	{
	}

	public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams request)
	{
		return false;
	}

	public override string ToString()
	{
		return Html;
	}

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

			DisposeLists();

			base.Dispose();
		}
	}

	private void DisposeLists()
	{
		if (_onloads != null)
		{
			_onloads.Clear();
			_onloads = null;
		}

		if (_list != null)
		{
			_list.Clear();
			_list = null;
		}
	}
}

/*
 * Renders a file manager item as a small HTML block with its icon and HTML-encoded name, used as a
 * list cell. The markup is built once in the constructor from the item's state, and IndexAsHTML
 * returns that same string on every request, so a later rename is not reflected. The component
 * also adds FileHeader.css to the page head.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
	public class OzGPC_FileHeader : OzGPC_Null
	{
		public string FileName;

		private string _html;

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> headers = base.HeadElements();

			// adding stylesheet for this component
			headers.Add(new OzHtmlHead_CSS("FileHeader.css"));
			return headers;
		}

		#region Constructors

		public OzGPC_FileHeader(OzFM file) : this (file, true) { }

		public OzGPC_FileHeader(OzFM file, bool addTitleAttr)
		{		
			Init(file, addTitleAttr);
		}

		#endregion

		#region Methods

		private void Init(OzFM file, bool addTitleAttr)
		{
			// A null item leaves _html null, so IndexAsHTML returns null.
			if (file == null)
				return;

			FileName = file.Name;
			var icon = file.GetIconPath();

			if(addTitleAttr)
			{
				// Recent files show their full path in the tooltip, other items their name.
				var titleAttribute = file.Type == OzFM_ItemType.RecentFile ? file.AbsolutePath : file.Name;
			
				// Hover effect to show full path instead of ElipsisStyle
				_html = "<div class='FileHeader' title='" + WebUtility.HtmlEncode(titleAttribute) + "'><img src='" + icon + "'><label>" + WebUtility.HtmlEncode(FileName) + "</label></div>"; 
			}
			else
			{
				_html = "<div class='FileHeader'><img src='" + icon + "'><label>" + WebUtility.HtmlEncode(FileName) + "</label></div>"; 				
			}
		}

		#endregion

		public override string IndexAsHTML(OzHttpRequestParams requestParams)
		{
			return _html;
		}


	}
}

/*
 * Shows a task's short description as label text next to a question-mark image whose tooltip holds
 * the long description, laid out horizontally. Initialize creates and adds both children on its
 * first call only, and later calls just update their text and tooltip; the task-based constructor
 * and SetValue both route through it.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Ozeki
{
	public class OzGPC_TaskDescription : OzGPC_List, IInput, IName
	{
		private OzGPC_Label _desc;
		private OzGPC_Image _popupDescription;
		private string _shortDesc;
		private string _longDesc;

        public OzGPC_TaskDescription()
		{
			Orientation = OzListItemType.Horizontal;
		}

		public OzGPC_TaskDescription(string desc)
		{
			Orientation = OzListItemType.Horizontal;
		}

		public OzGPC_TaskDescription(OzTask g)
		{
			Orientation = OzListItemType.Horizontal;
			Initialize(g.ShortDescription(), g.LongDescription());
		}
		public OzGPC_TaskDescription(Tuple<string,string> tpl)
		{
			Orientation = OzListItemType.Horizontal;
			Initialize(tpl.Item1, tpl.Item2);
		}

        protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> e = base.HeadElements();
			e.Add(new OzHtmlHead_CSS("TaskDescription.css"));
			return e;
		}

		private void Initialize(string shortDesc, string longDesc)
		{
			_shortDesc = shortDesc;
			_longDesc = longDesc;
			// Later calls reuse the existing label and image, so they are added to the list only
			// once.
			bool isNew = _desc == null;
			if (isNew)
			{
				_desc = new OzGPC_Label();
				_popupDescription = new OzGPC_Image("Form/GeneratedForm/Image/question.svg");
				_popupDescription.Class="TaskDescription";
			}
			OzGPCEx_ToolTip.AddToolTip(_popupDescription, _longDesc, null);
			_desc.Text = _shortDesc;
			if (isNew)
			{
				Add(_desc);
				Add(_popupDescription);
			}
		}

        public void SetValue(object value)
		{
			// A value that is not an OzTask becomes null here, and the next line then throws.
			OzTask t = value as OzTask;
			Initialize(t.ShortDescription(), t.LongDescription());
		}

		public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
			to = null;
			return true;
		}
		public string Name { get; set; }
	}
}

/*
 * Models one navigation panel entry: the title control lives in the node's model as its Content,
 * which the model renders as the clickable item, while the page content is kept in a separate
 * field and each replacement is announced through OnContentChanged. A string title is wrapped in a
 * 24px label; the two-argument constructors set the title first, then the content.
 */
using System;

namespace Ozeki
{
	public class PanelNodeEventArgs : EventArgs
	{
		internal OzGPC OldContent {get; private set;}
		internal OzGPC NewContent {get; private set;}
		public PanelNodeEventArgs(OzGPC oldContent, OzGPC newContent)
		{			
			OldContent = oldContent;
			NewContent = newContent;
		}
	}

	[OzA_Icon("User_top_menu.svg")]
    [OzA_NiceTypeName("Navigation Panel")]
    [OzA_Description("Please provide a description for this navigation GPC.")]
    [OzA_Model(typeof(OzGPC_PanelNode_Model), "PanelNode")]
    public class OzGPC_NavigationPanelNode : OzGPC
    {
		public new OzGPC_PanelNode_Model Model
		{
			get
			{
				return base.Model as OzGPC_PanelNode_Model;
			}
		}

		public event EventHandler<PanelNodeEventArgs> OnContentChanged;

		private OzGPC _content;
		public OzGPC Content
		{
			get
			{
				if (Model == null) return null;
				return _content;
			}
			set
			{
				// The event fires before the field is updated, so a handler reading Content still
				// sees the old value; it also fires when the same value is assigned again.
				CallOnContentChanged(_content, value);
				_content = value;
			}
		}

		public OzGPC Title
		{
			get
			{
				if (Model == null) return null;
				return Model.Content;
			}
			set
			{
				Model.Content = value;
			}
		}

		public string Link
		{
			get
			{
				return Model.Link;
			}
			internal set
			{
				Model.Link = value;
			}
		}

		public string NavPanelId
		{
			get
			{
				return Model.NavPanelId;
			}
			internal set
			{
				Model.NavPanelId = value;
			}
		}

		public OzGPC_NavigationPanelNode(string title)
		{
				var l = new OzGPC_Label(title) { CSS = { Text = { FontSize = "24px" } } };
				l.CSSUpdate();
				Init(l);
		}

		public OzGPC_NavigationPanelNode(OzGPC title)
		{
			Init(title);
		}


		public OzGPC_NavigationPanelNode(OzGPC title, OzGPC content) : this(title)
		{
			Content = content;
		}

		public OzGPC_NavigationPanelNode(string title, OzGPC content) : this(title)
		{
			Content = content;
		}

		private void Init(OzGPC title)
		{
			Title = title;
			Class = "PanelNode";
		}



		private void CallOnContentChanged(OzGPC oldContent, OzGPC newContent)
		{
			OnContentChanged.Raise(this, new PanelNodeEventArgs(oldContent, newContent));
		}

		public override string ToString()
		{
			return Title.ToString();
		}

		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC)
			{
				// Checked again inside the lock because another thread may have finished disposing
				// between the first check and taking the lock.
				if (IsDisposed) return;
				if (Content != null)
				{
					Content.Dispose();
					// Setting Content to null raises OnContentChanged with the already disposed
					// control as the old value.
					Content = null;
				}
				if (Title != null)
				{
					Title.Dispose();
					Title = null;
				}
				base.Dispose();
			}
		}
	}
}

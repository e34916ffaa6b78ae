/*
 * Shows the installed AI models as a blue-box panel with a caption and add icon, a list of model
 * previews and a footer count label. Init builds the parts and subscribes to the model manager's
 * item-count event. Each rebuild goes through addConnectionsToList, which clears and refills _list
 * and returns the model count. A count change rebuilds the list, replaces the footer label and
 * refreshes the panel. IndexB rebuilds again and writes the count text into the current label, and
 * Dispose unsubscribes from the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ozeki
{
   #region Store
   public class OzGPC_AIGateway_ModelList : OzGPC_BlueBox
   {
		public const string AddGif = "/addplus.svg";
		public const string EditGif = "/edit.svg";
		public const string TowerGif = "/fronticotower.gif";


		public string Title {
			get {
				return "AI Models";
			}
		}

		public string AddPageName {
			get {
				return "AIModels";
			}
		}

		public string AddText {
			get {
				return "Add new AI model...";
			}
		}

		/// <summary>
		/// Always refers to the label made by the latest CreateCustomFooter call, which
		/// setMainAndFooter runs in Init, so it is set before IndexB writes the count text into it.
		/// </summary>
		private OzGPC_List _list;
		private OzGPC_Label _countLabel;

		public OzGPC_AIGateway_ModelList()
		{
			Init();
		}

		#region Init:
		protected virtual void Init() {
			_list = new OzGPC_List()
			{
				ItemDistance = "8px"
			};

			_list.CSS.Box.Width = "100%";
			_list.CSSUpdate();

			// Dispose removes this handler. Until then, the manager's event holds a reference to
			// this panel and keeps triggering rebuilds on it.
			OzAIModelManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;

			InitCaption();
			initMainContainer();
			initFooter();
			int cnt = addConnectionsToList ();
			setMainAndFooter(cnt);
		}

		protected override List<OzHtmlHead> HeadElements () {
			List<OzHtmlHead> e = base.HeadElements ();
			e.Add(new OzHtmlHead_CSS ("BlueConnectionStatusPreview.css"));
			return e;
		}

		protected virtual void InitCaption()
		{
			CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, new List<string>(), false);
			CaptionRight.Content = new OzGPC_AddIcon("?a="+AddPageName+CyneTraStrings.NoCacheRandomString(), AddGif);
		}

		private void initMainContainer()
		{
			Main.Content = _list;
			Main.CSS.Background.Color = new OzColor (144, 241, 243, 246);
			Main.CSSUpdate ();
			InitAddLink();
		}

		protected virtual OzGPC InitAddLink()
		{
			OzGPC_Hyperlink panal = new OzGPC_Hyperlink("?a="+AddPageName+CyneTraStrings.NoCacheRandomString(), AddText)
			{
				Content = { CSS = { Text = { TextDecoration = TextDecoration.Underline, FontSize = "12px" }, Box = { MarginTop = "10px" } } }
			};
			panal.Content.CSSUpdate();
			return panal;
		}

		private void initFooter()
		{
			Footer.Content = new OzGPC_Label("Footer");
		}
		#endregion Init.



		void Instance_OnItemCountChanged (object sender, EventArgs e)
		{
			int cnt = addConnectionsToList ();
			setMainAndFooter (cnt);
			Refresh ();
		}
			

		private void setMainAndFooter(int cnt)
		{
			if (Footer.Content != null) Footer.Content.Dispose();
			Footer.Content = CreateCustomFooter(cnt);
		}


		int addConnectionsToList()
		{
			_list.Clear(true);

			List<OzAIModel> items = CreateItemList();
			// CreateItemList already orders by type name, then name. This sort by ID is stable, so
			// models with equal IDs keep that type-then-name order.
			var sortedList =
				from x in items
				orderby x.ID
				select x;

			bool empty = true;
			foreach (var con in sortedList)
			{
				var conpanel = displayItem(con);
				_list.Add(conpanel);
				empty = false;
			}
			// The description label appears only when there are no models. The add link is
			// appended in both cases, so _list is never left empty.
			if(empty) _list.Add_Label(AddDescription(), "auto", "auto");
			_list.Add(InitAddLink());

			// Returns the number of models, not the number of controls in _list, which also holds
			// the add link and possibly the description.
			return items.Count;
		}

		protected OzGPC displayItem(OzManagedItem item)
		{
			var model = item as OzAIModel;
			return new OzGPC_ModelPreview (model);
		}

		protected virtual string AddDescription() {
			return "No models are installed. To use AI, you need to install an AI model. \r\nMost computers can only handle one model at a time because of hardware limitations. \r\nClick on the link bellow to install your AI model!";
		}



		protected OzGPC CreateCustomFooter(int fileteredCount)
		{
			_countLabel = new OzGPC_Label();
			return _countLabel;
		}



		/// <summary>
		/// The footer counts the models in _list.
		/// Example: 0 gives "Please install a AI model!", 1 gives "1 AI model installed", 3 gives
		/// "3 AI models installed".
		/// </summary>
		public override void IndexB(OzHttpRequestParams requestParams)
		{
			// The list is rebuilt on every IndexB call, so the label text matches the manager's
			// current contents even when no count-change event fired.
			int modelCount = addConnectionsToList ();

			string MODEL_NAME = "AI model";

			if(modelCount == 0)
			{
				_countLabel.Text = "Please install a " + MODEL_NAME + "!";
			}
			else if(modelCount > 1)
			{
				_countLabel.Text = modelCount.ToString() + " " + MODEL_NAME + "s installed";
			}
			else
			{
				_countLabel.Text = modelCount.ToString() + " " + MODEL_NAME + " installed";
			}

			base.IndexB(requestParams);
		}

		protected List<OzAIModel> CreateItemList()
		{
			// Keeps only OzAIModel entries, so the as-cast in displayItem yields a model rather
			// than null.
			var selects = OzAIModelManager.Instance.Select().Where(x => x is OzAIModel);
			return selects.Query().OrderBy(c => c.EntityDescription.NiceTypeName).ThenBy(c => c.Name).ToList();
		}

		public override void Dispose()
		{
			// Checked again inside the lock, so a caller that waited on SYNC returns once another
			// thread has finished disposing.
			if (IsDisposed) return;
			lock (SYNC)
			{
				if (IsDisposed) return;
				OzAIModelManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;

				base.Dispose();
			}
		}
	}
   #endregion Store
}

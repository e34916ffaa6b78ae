/*
 * Base for a boxed panel that lists connections. Subclasses supply the title, icon, add-page name,
 * the filtered connections and the footer. This class builds the caption, a list with one preview
 * per connection plus an add link, and the footer. The list is rebuilt whenever the connection
 * manager reports a change in item count, and again before each IndexB render.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public abstract class OzGPC_ConnectionList : OzGPC_BlueBox
	{
        public const string AddGif = "/addplus.svg";
		public const string EditGif = "/edit.svg";
		public const string TowerGif = "/fronticotower.gif";

        private OzGPC_List _list;

        protected bool DisplayMPMLabels;

		public OzGPC_ConnectionList()
		{
            Init();
        }

		public abstract string Icon { get;}
		public abstract string Title { get;}

		public abstract string AddPageName { get;}

		public abstract string AddText { get;}


        /// <summary>
        /// Runs from the base constructor, so an override executes before the subclass constructor
        /// body. The list must exist before the main container shows it and before it is filled,
        /// and the footer needs the count that filling returns.
        /// </summary>
        protected virtual void Init()
        {
            _list = new OzGPC_List() { ItemDistance = "8px" };
            _list.CSS.Box.MarginLeft = "4px";
            _list.CSSUpdate();
            OzConnectionManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
            InitCaption();
            initMainContainer();
            initFooter();
            int cnt = addConnectionsToList();
            setMainAndFooter(cnt);

            DisplayMPMLabels = true;
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("BlueConnectionStatusPreview.css"));
            return list;
        }

        protected virtual void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon( Title, Icon, false);
             
			CaptionRight.Content = new OzGPC_AddIcon("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), AddGif);
        }

        private void initMainContainer()
        {
			Main.Content = _list;
		    Main.CSS.Background.Color = new OzColor(144,241,243,246);
		    Main.CSSUpdate();
            InitAddLink();
		}

        protected virtual OzGPC InitAddLink()
        {
            OzGPC_Hyperlink l= new OzGPC_Hyperlink("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), AddText);
            l.Content.CSS.Text.FontSize = "12px";
            l.Content.CSS.Text.TextDecoration = TextDecoration.Underline;
            l.Content.CSS.Box.MarginTop = "10px";
            l.Content.CSSUpdate();
            return l;
        }

        private void initFooter()
        {
            Footer.Content = new OzGPC_Label("Footer");
        }

		/// <summary>
		/// Refills the list, replaces the footer with one built for the new count, and refreshes
		/// the whole panel.
		/// </summary>
		private void Instance_OnItemCountChanged(object sender, EventArgs e)
		{
            int cnt = addConnectionsToList();
            setMainAndFooter(cnt);
            this.Refresh();
		}

        private void setMainAndFooter(int cnt)
        {
            if (Footer.Content != null)
            {
                Footer.Content.Dispose();
            }
            Footer.Content = CreateCustomFooter(cnt);
        }

        protected abstract OzGPC CreateCustomFooter(int filteredCount);

		/// <summary>
		/// Clears the list, then adds a preview for each connection from CreateFilterConnectionList
		/// in ascending ID order; with none, it shows AddDescriptionHtml instead. The add link
		/// always comes last. For example, three connections give three previews, then the link,
		/// and a return of 3.
		/// </summary>
		private int addConnectionsToList()
		{
            _list.Clear(true);

            List<OzC> toshow = CreateFilterConnectionList();

            var filteredlist = toshow.OrderBy(x => x.ID);

            bool firstCheck = false;
            foreach (var item in filteredlist)
			{
                OzGPC gpc = displayItem(item);
                _list.Add(gpc);
                firstCheck = true;
			}

            if(!firstCheck)
            {
                _list.Add_Label(AddDescriptionHtml(), "auto", "auto", OzGPC_Label.ContentMode.Html);
            }

		    _list.Add(InitAddLink());
            return toshow.Count;
		}

        protected abstract List <OzC> CreateFilterConnectionList();

        protected virtual OzGPC displayItem(OzManagedItem item)
        {
            return new OzGPC_ConnectionPreview(item as OzC, DisplayMPMLabels);
        }

        /// <summary>
        /// The label is created in HTML mode, so an override may return markup; by default this
        /// returns the plain text from AddDescription.
        /// </summary>
        protected virtual string AddDescriptionHtml()
        {
            return AddDescription();
        }

        /// <summary>
        /// The text shown in place of the list while it is empty.
        /// </summary>
        protected virtual string AddDescription()
        {
            return "No connections are installed. To communicate, you need to install at least one connection. Click on the link bellow!";
        }

        /// <summary>
        /// The manager is a singleton, so without unsubscribing its event would keep this panel
        /// reachable and keep calling it after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                OzConnectionManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;


                base.Dispose();
            }
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            addConnectionsToList();
            base.IndexB(requestParams);
        }
    }
}

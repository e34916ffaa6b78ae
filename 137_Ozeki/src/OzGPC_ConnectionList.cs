/*
 * Base for a blue box that lists the connections a subclass selects. It shows a caption with an
 * add icon, a list body ending in an add link, and a footer built by the subclass. The constructor
 * builds the list, subscribes to the connection manager's item-count event and fills the list and
 * footer once. Every count change rebuilds both and refreshes the box, IndexB rebuilds the list
 * before rendering, and Dispose detaches the event handler.
 */
using Ozeki.Common;
using Ozeki.Libs.HttpLib;
using Ozeki.Libs.Win;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki
{
    public abstract class OzGPC_ConnectionList : OzGPC_BlueBox
    {
        private OzGPC_List _list;
        public abstract string PageName { get; }
        public abstract string Title { get; }
        public abstract string AddText { get; }
        protected abstract OzGPC CreateCustomFooter(int filteredCount);
        protected abstract List<OzC> CreateFilterConnectionList();

        /// <summary>
        /// The abstract members are called from this base constructor, so a subclass's overrides
        /// run before that subclass's own constructor body.
        /// </summary>
        public OzGPC_ConnectionList()
        {
            _list = new OzGPC_List(){ItemDistance = "8px"};
            _list.CSS.Box.MarginLeft = "4px";
            _list.CSSUpdate();
            
            OzConnectionManager.Instance.OnItemCountChanged += new EventHandler<EventArgs>(Instance_OnItemCountChanged);
            InitCaption();
            initMainContainer();
            initFooter();

            int count = addConnectionsToList();
            setMainAndFooter(count);
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> h = base.HeadElements();
            h.Add(new OzHtmlHead_CSS("BlueConnectionStatusPreview.css"));
            return h;
        }

        protected virtual void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, "/fronticouser.svg");
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + PageName + CyneTraStrings.NoCacheRandomString());
        }
        
        private void initMainContainer()
        {
            Main.Content = _list;
            Main.CSS.Background.Color = new OzColor(144, 241, 243, 246);
            Main.CSSUpdate();
            InitAddLink();
        }

        protected virtual OzGPC InitAddLink()
        {
            OzGPC_Hyperlink label = new OzGPC_Hyperlink(
                "?a=" + PageName + CyneTraStrings.NoCacheRandomString(), 
                AddText);
            label.Content.CSS.Text.TextDecoration = TextDecoration.Underline;
            label.Content.CSS.Text.FontSize = "12px";
            label.Content.CSS.Box.MarginTop = "10px";
            label.Content.CSSUpdate();
            return label;
        }

        private void initFooter()
        {
            Footer.Content = new OzGPC_Label("Footer");
        }

        private void Instance_OnItemCountChanged(object sender, EventArgs e)
        {
            int count = addConnectionsToList();
            setMainAndFooter(count);
            this.Refresh();
        }

        /// <summary>
        /// The previous footer is disposed before the subclass supplies a new one, so the
        /// placeholder from initFooter and each earlier footer are disposed on every rebuild.
        /// </summary>
        private void setMainAndFooter(int cnt)
        {
            if(Footer.Content != null)
                Footer.Content.Dispose();
            Footer.Content = CreateCustomFooter(cnt);
        }

        /// <summary>
        /// Re-sorts the subclass's list by ID, so the order the subclass returns is not the order
        /// shown. An empty result shows a hint label instead of previews, and the add link is
        /// appended last in every case. The returned count equals the number of previews added.
        /// </summary>
        private int addConnectionsToList()
        {
            _list.Clear(true);
            List<OzC> filteredConnections = CreateFilterConnectionList();
            var sortedConnections = filteredConnections.OrderBy(x => x.ID);

            bool hasContent = false;
            foreach (OzC connection in sortedConnections)
            {
                _list.Add(new OzGPC_BlueConnectionPreview(connection));
                hasContent = true;
            }
            if (hasContent == false)
            {
                _list.Add_Label("No connections are installed. To communicate, " +
                                "you need to install at least one connection. Click on the link bellow!");
            }

            _list.Add(InitAddLink());

            return filteredConnections.Count;
        }

        /// <summary>
        /// IsDisposed is checked before and again inside the lock, so concurrent callers
        /// unsubscribe and dispose only once. Removing a new delegate built from the same method
        /// detaches the one added in the constructor, because delegate equality compares target and
        /// method.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed) return;
            lock (SYNC)
            {
                if (this.IsDisposed) return;
                OzConnectionManager.Instance.OnItemCountChanged -= new EventHandler<EventArgs>(Instance_OnItemCountChanged);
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

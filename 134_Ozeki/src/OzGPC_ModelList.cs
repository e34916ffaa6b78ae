/*
 * Shows a box listing every AI model held by the model manager singleton, each as a preview item,
 * followed by a link to the Models page and a footer label with the model count. Init builds the
 * caption, list and footer once. After that, the manager's item-count event rebuilds the list and
 * footer, and IndexB rebuilds the list and sets the count text on each request. Dispose removes
 * the event subscription so the singleton manager stops calling into a disposed box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_ModelList : OzGPC_BlueBox
    {
        public const string AddGif = "/addplus.svg";
        public const string EditGif = "/edit.svg";
        public const string TowerGif = "/fronticotower.gif";

        private OzGPC_List _list;
        private OzGPC_Label _countLabel;

        public string Title
        {
            get
            {
                return "AI Models";
            }
        }
        public string AddPageName
        {
            get
            {
                return "Models";
            }
        }

        public string AddText
        {
            get
            {
                return "Add new AI model...";
            }
        }

        public OzGPC_ModelList()
        {
            Init();
        }

        protected virtual void Init()
        {
            _list = new OzGPC_List();
            _list.ItemDistance = "8px";
            _list.CSS.Box.MarginLeft = "4px";
            _list.CSSUpdate();
            OzAIModelManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
            InitCaption();
            initMainContainer();
            initFooter();
            int cnt = addConnectionsToList();
            setMainAndFooter(cnt);

        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> ret = base.HeadElements();
            ret.Add(new OzHtmlHead_CSS("BlueConnectionStatusPreview.css"));
            return ret;
        }

        protected virtual void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, "OzIcon_manufacturing/040-manufacturing.svg", false);
            // Both the caption icon and the in-list link open the page named by AddPageName
            // ("Models"), with the NoCacheRandomString result appended.
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), AddGif);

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
            OzGPC_Hyperlink ret = new OzGPC_Hyperlink("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), AddText);
            ret.Content.CSS.Text.TextDecoration = Ozeki.TextDecoration.None;
            ret.Content.CSS.Text.FontSize = "12px";
            ret.Content.CSS.Box.MarginTop = "10px";
            ret.Content.CSSUpdate();
            return ret;
        }

        private void initFooter()
        {
            Footer.Content = new OzGPC_Label("Footer");
        }

        private void Instance_OnItemCountChanged(object sender, EventArgs e)
        {
            // Rebuilds the list and replaces the footer with a fresh, empty count label; its text
            // is set again by the next IndexB.
            int cnt = addConnectionsToList();

            setMainAndFooter(cnt);
            Refresh(); //Important! Otherwise all the close buttons are removed at this moment
        }

        private void setMainAndFooter(int cnt)
        {
            // Disposes the old footer before replacing it, so each rebuild leaves only one count
            // label alive.
            if (Footer.Content != null)
            {
                Footer.Content.Dispose();
            }

            Footer.Content = CreateCustomFooter(cnt);
        }

        private int addConnectionsToList()
        {
            // Clears the list first, so each call rebuilds it from the manager rather than
            // appending duplicates.
            _list.Clear(true);
            List<OzAIModel> items = CreateItemList();
            // Sorts by ID; because OrderBy is stable, models with equal IDs keep the type-name and
            // name order from CreateItemList.
            var ordered = items.OrderBy(x => x.ID);

            OzGPC item;
            bool found = false;
            foreach (OzAIModel connection in ordered)
            {
                item = displayItem(connection);
                _list.Add(item);
                found = true;
            }

            // With no models, a placeholder label takes the place of the previews; the add link is
            // appended last in both cases.
            if (found == false)
            {
                _list.Add_Label(AddDescription());
            }

            _list.Add(InitAddLink());

            // Returns the number of models, not the number of list entries, which also include the
            // link and possibly the placeholder.
            return items.Count;
        }

        /// <summary>
        /// Returns one model preview for an AI model.
        /// </summary>
        /// <param name="item">The AI model.</param>
        /// <returns>Model preview for the AI model.</returns>
        protected OzGPC displayItem(OzManagedItem item)
        {
            return new OzGPC_ModelPreview(item as OzAIModel);
        }

        protected virtual string AddDescription()
        {
            return "No connections are installed. To communicate, you need to install at least one connection. Click on the link bellow!";
        }

        protected OzGPC CreateCustomFooter(int fileteredCount)
        {
            _countLabel = new OzGPC_Label();
            return _countLabel;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            int cnt = addConnectionsToList();

            string connectionName = "AI model";
      
            // Relies on _countLabel having been created by setMainAndFooter in Init. For example,
            // cnt 0 gives "Please install a AI model!", 1 gives "1 AI model installed", and 3
            // gives "3 AI models installed".
            if (cnt == 0)
            {
                _countLabel.Text = "Please install a " + connectionName + "!";
            }
            else
            {
                if (cnt > 1)
                {
                    _countLabel.Text = cnt.ToString() + " " + connectionName + "s installed";
                }
                else
                {
                    _countLabel.Text = cnt.ToString() + " " + connectionName + " installed";
                }
            }

            base.IndexB(requestParams);
        }

        protected List<OzAIModel> CreateItemList()
        {
            // Keeps only OzAIModel items and orders them by the type's display name, then by model
            // name.
            List<OzAIModel> filtered = OzAIModelManager.Instance.Select().Where(x => x is OzAIModel).Query()
                .OrderBy(c => c.EntityDescription.NiceTypeName)
                .ThenBy(c => c.Name).ToList();
            return filtered;
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            // IsDisposed is checked again under SYNC, so of two concurrent Dispose calls only one
            // unsubscribes and runs base disposal.
            lock (SYNC)
            {

                if (IsDisposed) { return; }
                OzAIModelManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;

                base.Dispose();
            }
        }
    }
}

/*
 * Base welcome page that keeps one quick-start setting in step with a checkbox: checked stores the
 * quick-start page as the page to show, unchecked stores home. The app constructor finds the app's
 * OzConf_QuickStartSettings item, creates the checkbox and sets it from the config. Each render
 * sets it again, and checking or unchecking writes the choice back through the app's config
 * manager. Subclasses lay out content with TakeMeToTheDashboard and CreateSeparator, and Dispose
 * detaches and disposes the checkbox.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class Page_Welcome_Chat : OzGPC_List
    {
        /// <summary>
        /// The first constructor gives the title image, product name and subtitle default values;
        /// subclasses can read or replace them.
        /// </summary>
        protected string titleimage;
        protected string productlongname;
        protected string productsubtitle;

        /// <summary>
        /// Set only by the app constructor; SaveConfig reaches the config manager through it.
        /// </summary>
        private OzApp _app;

        public OzConf_QuickStartSettings Config;
        public OzGPC_CheckBox TakeMeCheckbox { get; set; }

        /// <summary>
        /// Sets layout only; on this path Config and TakeMeCheckbox stay null, and IndexB then only
        /// renders the base.
        /// </summary>
        public Page_Welcome_Chat(OzListItemType listItemType, string distance = null)
        {
            Orientation = listItemType;
            ItemDistance = distance;

            titleimage = "img_notification.svg";
            productlongname = "Contoso Bulk Messenger";
            productsubtitle = "Professional Bulk SMS, E-mail and Voice Call System. It allows you to import your contacts from various sources, and deliver personalized information.";
        }

        public Page_Welcome_Chat(OzApp app, OzListItemType listItemType, string distance = null): this(listItemType, distance)
        {
            _app = app;

            var configManager = app.GetConfigManager();
            // With no config manager, the page stays without config or checkbox.
            if ((object)configManager == null) return;


            // Takes the first OzConf_QuickStartSettings item from the manager.
            Config = configManager.Select().Where(x=> x is OzConf_QuickStartSettings ).First() as OzConf_QuickStartSettings;

            if ((object)Config == null) return;
 
            TakeMeCheckbox = new OzGPC_CheckBox("tmc");
            TakeMeCheckbox.OnChecked += TakeMeCheckbox_OnChecked;
            TakeMeCheckbox.OnUnChecked += TakeMeCheckbox_OnUnChecked;

            // The checkbox mirrors the stored page: QuickStart gives checked, any other value
            // unchecked.
            if (Config.DisplayPage == OzPageType.QuickStart)
                TakeMeCheckbox.Check(false);
            else
                TakeMeCheckbox.UnCheck(false);
        }

        /// <summary>
        /// Sets the checkbox from Config again on each render, so a value changed elsewhere shows
        /// on reload.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if ((object)Config == null)
            {
                base.IndexB(r);
                return;
            }

            if (Config.DisplayPage == OzPageType.QuickStart)
                TakeMeCheckbox.Check(false);
            else
                TakeMeCheckbox.UnCheck(false);

            base.IndexB(r);
        }

        /// <summary>
        /// Returns a horizontal or vertical line with zero margin; the horizontal one is the
        /// default.
        /// </summary>
        protected OzGPC CreateSeparator(OzOrientation orientation = OzOrientation.Horizontal)
        {
            if (orientation == OzOrientation.Horizontal)
            {
                var separator = new OzGPC_HR() {Style = HRStyle.Style1, CSS = {Box = {Margin = "0"}}};
                separator.CSSUpdate();

                return separator;
            }
            else
            {
                var separator = new OzGPC_HRVertical() {Style = HRStyle.Style1, CSS = {Box = {Margin = "0"}}};
                separator.CSSUpdate();

                return separator;
            }
        }

        /// <summary>
        /// Checking stores QuickStart and saves at once; unchecking stores Home the same way.
        /// </summary>
        private void TakeMeCheckbox_OnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
                Config.DisplayPage = OzPageType.QuickStart;

                SaveConfig();
        }

        private void TakeMeCheckbox_OnUnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
                Config.DisplayPage = OzPageType.Home;

                SaveConfig();
        }

        /// <summary>
        /// Writes Config back through the app's config manager; depends on _app, which only the app
        /// constructor sets.
        /// </summary>
        private void SaveConfig()
        {
            _app.GetConfigManager().UpdateItem(Config);
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var headList = base.HeadElements();
            headList.Add(new OzHtmlHead_CSS("Page_Welcome.css"));
            return headList;
        }

        /// <summary>
        /// A horizontal row with the checkbox and its label; it needs TakeMeCheckbox, which exists
        /// only when the app constructor found the config.
        /// </summary>
        protected OzGPC TakeMeToTheDashboard()
        {
            var list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "1em" };
            list.AddClass("NavigateCheckbox");

            list.Add(TakeMeCheckbox);
            list.Add(new OzGPC_Label("Take me directly, to the dashboard after login"));

            return list;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                // Handlers are removed before the checkbox is disposed and set to null, so this
                // page no longer receives its events.
                if (TakeMeCheckbox != null)
                {
                    TakeMeCheckbox.OnChecked   -= TakeMeCheckbox_OnChecked;
                    TakeMeCheckbox.OnUnChecked -= TakeMeCheckbox_OnUnChecked;

                    TakeMeCheckbox.Dispose();
                    TakeMeCheckbox = null;
                }

                base.Dispose();
            }
        }
    }
}

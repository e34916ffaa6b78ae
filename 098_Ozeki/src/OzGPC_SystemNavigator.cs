using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Object for creating a Diagnostics App for the System Information page
    /// </summary>
    public class OzGPC_SystemNavigator : OzGPC_List
    {
        /// <summary>
        /// List of the performance icons on the left
        /// </summary>
        protected List<OzGPC_PerformanceEntry> _performanceIcons;
        /// <summary>
        /// Stores the current selected icon --> (value is not null if there are icons available)
        /// </summary>
        protected OzGPC_PerformanceEntry _selectedIcon;
        /// <summary>
        /// Element that displays the performance icons details
        /// </summary>
        protected OzGPC_Container _container;
        /// <summary>
        /// Column holding the section title and, below it in insertion order, every icon added
        /// through AddPerformanceIcon.
        /// </summary>
        protected OzGPC_List leftList;

        /// <summary>
        /// Constructor of the navigation panel, which creates the structure for the panel, with the given title added to the left list.
        /// </summary>
        /// <param name="title">Title of the navigation panel</param>
        public OzGPC_SystemNavigator(string title)
        {
            // Horizontal so the left list, the separator and the detail container sit side by
            // side.
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";

            _performanceIcons = new List<OzGPC_PerformanceEntry>();

            this.Class += " SystemInformation";
            IsResponsive = true;
            _container = new OzGPC_Container();
            _container.Class = "PerformanceContainer";

            leftList = new OzGPC_List();
            leftList.ItemDistance = "0";
            leftList.CSS.Box.MinWidth = "265px";
            leftList.CSSUpdate();
            leftList.Add(new OzGPC_SectionTitle(title), "100%", "auto");
            Add(leftList);
            var hr = new OzGPC_HRVertical("auto", "1px");
            hr.Class = "VerticalHR";
            hr.Style = HRStyle.Style1;

            var hrContainer = new OzGPC_Container();
            hrContainer.Class = "HRContainer";
            hrContainer.Content = hr;

            Add(hrContainer);

            _selectedIcon = null;

            // Add returns the wrapper of the container, so the flex growth is set on that wrapper.
            // This lets the detail area take the width left over by the 265px column.
            var div = Add(_container);
            div.CSS.Box.FlexGrow = "1";
            div.CSSUpdate();
        }

        /// <summary>
        /// Adds a performance icon to the left list of the navigation panel, and sets its JS OnClick event. If set to default icon, then its CONTENT is what will be displayed by default in the PerformanceContainer of the navigation panel.
        /// </summary>
        /// <param name="icon">OzGPC_PerformanceEntry object to add to left list</param>
        /// <param name="defaultIcon">True if it's the default system information icon</param>
        /// <returns>The added icon</returns>
        public OzGPC_PerformanceEntry AddPerformanceIcon(OzGPC_PerformanceEntry icon, bool defaultIcon = false)
        {
            // Subscribed for every added icon; DisposePerformanceIcons removes it again.
            icon.JS.OnClick += Icon_OnClick;
            leftList.Add(icon, "100%", "auto");
            _performanceIcons.Add(icon);
            if (defaultIcon)
            {
                // Only the content is shown. The icon is not marked selected and _selectedIcon
                // stays null, so IndexB still selects the first icon on the first render.
                _container.Content = icon.Content;
                _container.Refresh();
            }
            return icon;
        }

        /// <summary>
        ///  SystemInformation.css is added
        /// </summary>
        /// <returns></returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();

            elements.Add(new OzHtmlHead_CSS("SystemInformation.css"));

            return elements;
        }

        /// <summary>
        /// Updates the icons' percentage
        /// </summary>
        public void Update()
        {
            foreach (OzGPC_PerformanceEntry icon in _performanceIcons)
            {
                icon.Update(true);
            }
        }

        /// <summary>
        /// If no icon is selected, it selects the first icon from performance icons list. If this page has been default, e.g.: user click's the nav bar title
        /// </summary>
        /// <param name="r">The client's relay</param>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Selection happens before base.IndexB so the first render already carries the
            // selected class and content. With no icons, nothing is selected.
            if (_selectedIcon == null && _performanceIcons.Count > 0)
            {
                SetSelectedIcon(_performanceIcons[0]);
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Unselect "icon" called when another icon has been clicked.
        /// </summary>
        /// <param name="ozgpc">Performance icon (OzGPC_List)</param>
        protected void UnSelect(OzGPC ozgpc)
        {
            // An icon without a Model is left with its class unchanged.
            if (ozgpc.Model == null)
                return;

            string oldClass = ozgpc.Class;
            // The leading space matches exactly what Select appends. Replace removes every
            // occurrence, so a class appended twice is cleared too.
            ozgpc.Class = oldClass.Replace(" SelectedSystemIcon", string.Empty);
            ozgpc.RefreshClass();
        }

        /// <summary>
        /// Select "icon" and add "SelectedSystemIcon" class, which is used for styling
        /// </summary>
        /// <param name="ozgpc">Performance icon</param>
        protected void Select(OzGPC ozgpc)
        {
            string oldClass = ozgpc.Class;
            ozgpc.Class = oldClass + " SelectedSystemIcon";
            ozgpc.RefreshClass();
        }

        /// <summary>
        /// Sets the clicked icon as selected icon, and displays its content in the container.
        /// </summary>
        /// <param name="icon">Clicked performance icon.</param>
        protected void SetSelectedIcon(OzGPC_PerformanceEntry icon)
        {
            // UpdateEnable doubles as the selection flag. An icon that is already enabled is
            // neither styled nor shown again, and only _selectedIcon is reassigned.
            if (!icon.UpdateEnable)
            {
                icon.UpdateEnable = true;
                Select(icon);
                icon.Content.Refresh();
                _container.Content = icon.Content;
                _container.Refresh();
            }
            _selectedIcon = icon;
        }

        /// <summary>
        /// Sets the what detailed information to show from a clicked performance icon.
        /// </summary>
        /// <param name="sender">OzGPC_List object is received.</param>
        /// <param name="e"></param>
        protected void Icon_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The sender is matched to a registered icon by ID. Clicks from any other sender are
            // ignored.
            OzGPC_List list = sender as OzGPC_List;
            if (list == null)
            {
                return;
            }
            OzGPC_PerformanceEntry clickedIcon = null;
            foreach (OzGPC_PerformanceEntry entry in _performanceIcons)
            {
                if (entry.ID == list.ID)
                {
                    clickedIcon = entry;
                    break;
                }
            }
            if (clickedIcon == null)
            {
                return;
            }
            // The previous icon is disabled before the new one is set. Clicking the selected icon
            // again therefore unselects it and then reselects it, refreshing its content.
            if (_selectedIcon != null && _selectedIcon.UpdateEnable)
            {
                _selectedIcon.UpdateEnable = false;
                UnSelect(_selectedIcon);
            }
            SetSelectedIcon(clickedIcon);
        }

        private void DisposeContainer()
        {
            if (_container == null)
            {
                return;
            }
            _container.Dispose();
            _container = null;
        }

        private void DisposePerformanceIcons()
        {
            if (_performanceIcons == null)
                return;

            foreach (OzGPC_PerformanceEntry entry in _performanceIcons)
            {
                if (entry == null)
                    continue;
                if (entry.JS != null)
                    entry.JS.OnClick -= Icon_OnClick;
                entry.Dispose();
            }
            _performanceIcons.Clear();
            _performanceIcons = null;
        }

        private void DisposeSelectedIcon()
        {
            if (_selectedIcon == null)
            {
                return;
            }
            _selectedIcon.Dispose();
            _selectedIcon = null;
        }

        private void DisposeLeftList()
        {
            if (leftList == null)
            {
                return;
            }
            leftList.Dispose();
            leftList = null;
        }

        /// <summary>
        /// Dispose members instantly.
        /// </summary>
        public override void Dispose()
        {
            // The check outside the lock skips locking once disposed. The check inside covers a
            // concurrent Dispose that finished while this call waited for SYNC.
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Each helper nulls its field after disposing, so later calls find nothing to
                // dispose.
                DisposeContainer();
                DisposePerformanceIcons();
                DisposeSelectedIcon();
                DisposeLeftList();

                base.Dispose();
            }
        }
    }
}

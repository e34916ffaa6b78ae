/*
 * Renders the shared cluster IP section. It has a line with the current address, an Edit link to
 * the Cluster IP address page, and a cog image that shows or hides a row with Acquire and Release
 * buttons. The address label follows additions and updates in the cluster IP manager. The buttons'
 * enabled state is recomputed on those events and whenever the network connection is gained or
 * lost. Button clicks ask the cluster network object to take or give up the address. Dispose
 * removes the IP manager, network and click subscriptions.
 */
namespace Ozeki
{
    /// <summary /> This GPC display the cluster IP, and it
    /// enables the developer to release or acquire ip address./>
    public class OzGPC_ClusterIP : OzGPC_List
    {
        /// <summary />Constructor./>
        public OzGPC_ClusterIP()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "5px";
            OzGPC_SectionTitle sctitle = new OzGPC_SectionTitle("Shared Cluster IP");
            Add(sctitle, "100%", "auto");
            // Creates _ipValue, the label the IP event handlers later update.
            Add(createCurrentIPLine());
            subscribeIPUpdateEvents();
            // The button row is built last; building it subscribes the network events and sets the
            // initial button state.
            Add(createReleaseAcquireButtons());
        }
       
      

        private void subscribeIPUpdateEvents()
        {
            OzClusterIPManager.Instance.OnItemAdded += Instance_OnItemAdded;
            OzClusterIPManager.Instance.OnItemUpdated += Instance_OnItemUpdated;
        }

        private void unsubscribeIPUpdateEvents()
        {
            OzClusterIPManager.Instance.OnItemAdded -= Instance_OnItemAdded;
            OzClusterIPManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
        }

        /// <summary>
        /// Added and updated IP items are handled the same way: refresh the shown address, then
        /// recheck which button may be used.
        /// </summary>
        private void Instance_OnItemAdded(object sender, OzEventArgs<OzClusterIP> e)
        {
            RefreshIPValue();
            updateReleaseButtonState();
        }

        private void Instance_OnItemUpdated(object sender, OzEventArgs<OzClusterIP> e)
        {
            RefreshIPValue();
            updateReleaseButtonState();
        }

        /// <summary>
        /// Reads the first IP from the manager and re-renders the label only when its text actually
        /// changed.
        /// </summary>
        private void RefreshIPValue()
        {
            string ipValue = OzClusterIPManager.Instance.FirstIP().IPAddress;
            if (_ipValue.Text != ipValue)
            {
                _ipValue.Text = ipValue;
                _ipValue.Refresh();
            }

        }

        private OzGPC createCurrentIPLine()
        {
            OzGPC_List lineItem = new OzGPC_List();
            lineItem.Orientation = OzListItemType.Horizontal;
            lineItem.ItemDistance = "5px";
            lineItem.Add(createIpLabel());
            lineItem.Add(createIpValue());
            lineItem.Add(createEditButton());
            lineItem.Add(createReleaseListViewButton());            
            return lineItem;
               
        }

        private OzGPC createIpLabel()
        {
            // The &nbsp; keeps "Cluster IP:" on one line, and Html mode is needed for the entity
            // to render.
            OzGPC gpc = new OzGPC_Label("Cluster&nbsp;IP:", OzGPC_Label.ContentMode.Html);
            gpc.CSS.Text.FontSize = "18px";
            gpc.CSSUpdate();
            return gpc;
        }

        /// <summary>
        /// Falls back to an empty label when no cluster IP exists yet, so the line then shows only
        /// "Cluster IP:" and the buttons.
        /// </summary>
        private OzGPC createIpValue()
        {
            string defaultText = string.Empty;
            OzClusterIP ip = OzClusterIPManager.Instance.FirstIP();
            if (ip != null)
            {
                defaultText = ip.IPAddress;
            }
            _ipValue = new OzGPC_Label(defaultText);
            _ipValue.CSS.Text.FontSize = "18px";
            _ipValue.CSSUpdate();
            
            return _ipValue;
        }

        private OzGPC createEditButton()
        {
            // Points at the site map page titled "Cluster IP address"; URL-encoding keeps the
            // spaces intact in the query string.
            OzGPC gpc = new OzGPC_Button_Url("/?a=" + OzHttpUtility.UrlEncode("Cluster IP address"), "Edit");
            gpc.CSS.Box.AlignSelf = BoxAlignItems.Flex_Start;
            gpc.CSSUpdate();
            return gpc;
        }

        /// <summary>
        /// The cog image opens and closes the Acquire/Release row, which starts hidden.
        /// </summary>
        private OzGPC createReleaseListViewButton()
        {
            _releaseListView = new OzGPC_Image("cog.svg");
            _releaseListView.CSS.Box.Width = "24px";
            _releaseListView.CSS.Box.Height = "24px";
            _releaseListView.CSSUpdate();
            _releaseListView.JS.InitScript(OzScriptType.OnClick);
            _releaseListView.JS.OnClick += releaseButtonListView_OnClick ;
            return _releaseListView;
            
        }

        /// <summary>
        /// Flips the row between None and Flex, then pushes both the style change and a refresh to
        /// the client.
        /// </summary>
        private void releaseButtonListView_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_releaseButtonList.CSS.Box.Display == BoxDisplay.None)
            {
                _releaseButtonList.CSS.Box.Display = BoxDisplay.Flex;
            }
            else
            {
                _releaseButtonList.CSS.Box.Display = BoxDisplay.None;
            }
            _releaseButtonList.CSSUpdate();
            _releaseButtonList.Refresh();
        }

        /// <summary>
        /// Network events are subscribed and the initial state is computed only after both buttons
        /// exist, because updateReleaseButtonState touches both of them.
        /// </summary>
        private OzGPC createReleaseAcquireButtons()
        {
            _releaseButtonList = new OzGPC_List();
            _releaseButtonList.Orientation = OzListItemType.Horizontal;
            _releaseButtonList.ItemDistance = "5px";
            _releaseButtonList.CSS.Box.Display = BoxDisplay.None;
            _releaseButtonList.CSSUpdate();
            _releaseButtonList.Add(createAcquireButton());
            _releaseButtonList.Add(createReleaseButton());
            subscribeNetworkEvents();
            updateReleaseButtonState();
            return _releaseButtonList;
        }

        private OzGPC createReleaseButton()
        {
   
            _buttonRelease = new OzGPC_Button("Release Cluster IP");
            _buttonRelease.Class = "OzRedControlButton OzControlButton";
            _buttonRelease.JS.OnClick += buttonRelease_OnClick;
            return _buttonRelease;
        }

        /// <summary>
        /// This handler does not touch the label or buttons itself; they change only through the
        /// subscribed events.
        /// </summary>
        private void buttonRelease_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzClusterNetwork.Instance.ReleaseClusterIP();
       }

        private OzGPC createAcquireButton()
        {
            _buttonAcquire = new OzGPC_Button("Acquire Cluster IP");
            _buttonAcquire.Class = "OzGreenControlButton OzControlButton";
            _buttonAcquire.JS.OnClick += buttonAcquire_OnClick;
            return _buttonAcquire;

        }

        /// <summary>
        /// Like the release handler, it only calls the network object and leaves UI updates to the
        /// events.
        /// </summary>
        private void buttonAcquire_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzClusterNetwork.Instance.AddClusterIP();
        }

        private void subscribeNetworkEvents()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished +=  Instance_OnNetworkConnectionEstablished;
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost +=  Instance_OnNetworkConnectionLost;
        }

        private void unsubscribeNetworkEvents()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -=  Instance_OnNetworkConnectionEstablished;
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost -=  Instance_OnNetworkConnectionLost;
        }

        private void Instance_OnNetworkConnectionLost(object sender, System.EventArgs e)
        {
            updateReleaseButtonState();
        }

        private void Instance_OnNetworkConnectionEstablished(object sender, System.EventArgs e)
        {
            updateReleaseButtonState();
        }

        /// <summary>
        /// Three cases. If the cluster IP is not valid, both buttons are disabled. If it is valid
        /// and this machine owns it, only Release is enabled. If it is valid but owned elsewhere,
        /// only Acquire is enabled. So at most one button is ever enabled.
        /// </summary>
        private void updateReleaseButtonState()
        {
            if (OzClusterManager.Instance.IsClusterIPValid(true))
            {
                if (OzClusterNetwork.Instance.AmIClusterIPOwner())
                {
                    _buttonAcquire.Enabled = false;
                    _buttonAcquire.Refresh();
                    _buttonRelease.Enabled = true;
                    _buttonRelease.Refresh();
                }
                else
                {
                    _buttonAcquire.Enabled = true;
                    _buttonAcquire.Refresh();
                    _buttonRelease.Enabled = false;
                    _buttonRelease.Refresh();
                }

            }
            else
            {
                _buttonAcquire.Enabled = false;
                _buttonAcquire.Refresh();
                _buttonRelease.Enabled = false;
                _buttonRelease.Refresh();
            }
        }

        /// <summary>
        /// Detaches both click handlers, skipping any button or JS object that was never created.
        /// </summary>
        private void releaseButtonEvents()
        {
            releaseButtonRelease();
            releaseButtonAcquire();
        }

        private void releaseButtonRelease()
        {
            if (_buttonRelease == null) return;
            if (_buttonRelease.JS == null) return;
            _buttonRelease.JS.OnClick -= buttonRelease_OnClick;
        }

        private void releaseButtonAcquire()
        {
            if (_buttonAcquire == null) return;
            if (_buttonAcquire.JS == null) return;
            _buttonAcquire.JS.OnClick -= buttonAcquire_OnClick;
        }
        /// <summary>
        /// Created by the factory methods during construction and used by the handlers afterwards.
        /// </summary>
        OzGPC_Label _ipValue;
       
        OzGPC_Image _releaseListView;
        OzGPC_List _releaseButtonList;
        OzGPC_Button _buttonRelease;
        OzGPC_Button _buttonAcquire;
        /// <summary>
        /// Unsubscribes from the singleton managers, which would otherwise keep references to this
        /// component and keep calling it. IsDisposed is checked twice around SYNC, as in the other
        /// widgets.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;
                unsubscribeIPUpdateEvents();
                releaseButtonEvents();               
                unsubscribeNetworkEvents();
                base.Dispose();
            }
        }

    }
}

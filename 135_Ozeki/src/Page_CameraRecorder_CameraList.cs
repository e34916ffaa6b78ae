/*
 * Two-pane page that lists every camera connection on the left and shows the selected camera on
 * the right. _cameras maps each camera to its list item. The left list is rebuilt on every page
 * load from the connection manager, while its OnItemAdded and OnItemDeleted events add or remove
 * single items and refresh them live. A placeholder label stands in while the list is empty and is
 * cleared before the next update. Clicking an item fills the right pane with the camera's name, a
 * details button and a test view, and the selection is kept across reloads. Dispose unhooks the
 * manager events and every item click handler.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class Page_CameraRecorder_CameraList : OzGPC_BlueBoxDouble
    {
        //########################################
        // CameraRecorderList.css
        protected override List<OzHtmlHead> HeadElements()
        {
            var e = base.HeadElements();
            e.Add(new OzHtmlHead_CSS("CameraRecorderList.css"));
            return e;
        }
        //----------------------------------------
        // PRIVATE MEMBERS
        //----------------------------------------
        // List of the added cameras.
        private Dictionary<OzC_CameraDevice, OzGPC> _cameras;
        // A list in the left window of the camera list.
        private OzGPC_List _cameraLeftList;
        // true if the list contains an item that tells
        // that no camera is found.
        //
        private bool _noCameraFound;
        // The selected camera.
        private OzC_CameraDevice _selectedCamera;
        // The Gpc object of the selected camera.
        private OzGPC _selectedGPC;

        //----------------------------------------
        // CONSTRUCTOR
        //----------------------------------------
        public Page_CameraRecorder_CameraList()
        {
            _cameras = new Dictionary<OzC_CameraDevice, OzGPC>();
            //-------------------------------
            // CSS settings
            //-------------------------------
            AddClass("CameraRecorderList");
            // Removes the inline page width and the left pane's min and max widths, so those box
            // sizes are no longer set inline on the elements.
            CSS.Box.RemoveCSS(BoxPropertiesEnum.Width);
            CSSUpdate();
            LeftContainer.AddClass("CameraLeftList");
            LeftContainer.CSS.Box.RemoveCSS(BoxPropertiesEnum.MinWidth);
            LeftContainer.CSS.Box.RemoveCSS(BoxPropertiesEnum.MaxWidth);
            LeftContainer.CSSUpdate();
            //-------------------------------
            InitCaption();
            InitFooter();
            //-------------------------------
            // Connection manager events
            //-------------------------------
            OzConnectionManager.Instance.OnItemAdded += Instance_OnItemAdded;
            // These subscriptions on the shared manager keep this page referenced until Dispose
            // removes them.
            OzConnectionManager.Instance.OnItemDeleted += Instance_OnItemDeleted;
        }

        //----------------------------------------
        // PRIVATE METHODS
        //----------------------------------------
        // Method to initialize the display caption text.
        //
        private void InitCaption()
        {
            var cmp = new OzGPC_Label("Camera list");
            cmp.Class = "CameraLeftListCaption";
            this.LeftBox.CaptionLeft.Content = cmp;
        }

        // Method to initialize the display footer
        // to the "Create new camera" button.
        //
        private void InitFooter()
        {
            // The button opens a new-item form for OzC_Video. Its second argument is "?a="
            // followed by the app's cameras panel page name.
            var bt = new OzGPC_OpenNewForm(
                typeof(OzC_Video),
                "?a=" + OzAppCameraRecorder.Instance.PageName_NavPanel_Cameras,
                "Create new camera");
            this.LeftBox.Footer.Content = bt;
        }

        // Method to initialize the list of the cameras.
        //
        private void InitCameraList(bool isRefresh = false)
        {
            if (_cameras == null)
            {
                return;
            }
            // The old list and its click handlers are released and the map is emptied before a new
            // list is built, so items are never doubled across loads.
            DisposeCameraList();
            _cameras.Clear();
            _cameraLeftList = new OzGPC_List() { ItemDistance = "2px" };
            _cameraLeftList.CSS.Box.Width = "100%";
            _cameraLeftList.CSSUpdate();

            // Every connection that is an OzC_CameraDevice is fed through the same add path the
            // OnItemAdded event uses.
            var lst = OzConnectionManager.Instance
                .Select()
                .Where(x => x is OzC_CameraDevice)
                .Query();

            // _noCameraFound may still be true from the previous list here. UpdateCameraList then
            // clears the new, empty list, resets the flag and sets it again only if no cameras
            // were added.
            UpdateCameraList(lst, OzUpdateEventType.Added, isRefresh);
            // The items were rebuilt, so the remembered camera's new item is found by key and
            // highlighted again.
            SetSelectedClass(isRefresh);
            this.LeftBox.Main.Content = _cameraLeftList;
        }

        // Sets the class to de 'CameraListItemSelected' CSS class
        // for the element associated with the selected camera.
        //
        private void SetSelectedClass(bool isRefresh = false)
        {
            if (_selectedCamera == null)
            {
                return;
            }
            OzGPC gpc;
            // If the selected camera is no longer in the list, nothing is highlighted and
            // _selectedGPC keeps its previous value.
            if (!_cameras.TryGetValue(_selectedCamera, out gpc))
            {
                return;
            }
            // _selectedGPC now points at the new item, so a later deselection removes the class
            // from the element actually shown.
            _selectedGPC = gpc;
            gpc.AddClass("CameraListItemSelected");
            if (isRefresh)
                gpc.RefreshClass();
        }

        // This method is called on the display loads,
        // this method initializes the cameras list, and
        // selects the earlier selected camera.
        //
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            InitCameraList();
            // The right pane is rebuilt for the remembered camera using the item SetSelectedClass
            // just stored. Nothing is refreshed because the page render follows.
            if (_selectedCamera != null)
            {
                SelectCamera(_selectedCamera, _selectedGPC);
            }
            base.IndexB(requestParams);
        }

        // Connection manager.OnItemAdded event method.
        //
        private void Instance_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            // Non-camera connections raise the same manager events and are ignored.
            if (!(e.Item is OzC_CameraDevice))
            {
                return;
            }
            // Wrapped in a one-item list and refreshed, because this event arrives outside a page
            // render.
            var lst = new List<OzC> { e.Item };
            UpdateCameraList(lst, OzUpdateEventType.Added, true);
        }

        // Connection manager.OnItemDeleted event method.
        //
        private void Instance_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            if (!(e.Item is OzC_CameraDevice))
            {
                return;
            }
            var lst = new List<OzC> { e.Item };
            UpdateCameraList(lst, OzUpdateEventType.Deleted, true);
        }

        // Creates an element for the camera list.
        //
        private void AddCamera(OzC_CameraDevice camera)
        {
            if (camera == null || _cameras == null)
            {
                return;
            }
            // A camera already in the map is skipped, so repeated Added events do not create
            // duplicate items.
            if (_cameras.ContainsKey(camera))
            {
                return;
            }
            var c = CreateCameraListItem(camera);
            c.JS.Script.InitScript(OzScriptType.OnClick);
            // Camera_OnClick later finds the camera for this item by a reverse lookup over the
            // map's values.
            c.JS.OnClick += Camera_OnClick;
            _cameras.Add(camera, c);
            _cameraLeftList.Add(c);
        }

        // Method called on camera list element click.
        //
        private void Camera_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var gpc = sender as OzGPC;
            if (_cameras == null || gpc == null)
            {
                return;
            }
            // Linear search for the camera whose item raised the click. When nothing matches, the
            // default pair's Key is null.
            var camera = _cameras.FirstOrDefault(x => x.Value == gpc).Key;
            if (camera == null)
            {
                return;
            }
            // Clicking the camera that is already selected does nothing, so its right pane is not
            // torn down and rebuilt.
            if (camera == _selectedCamera)
            {
                return;
            }
            // Refresh is requested because a click arrives after the page has been shown.
            SelectCamera(camera, gpc, true);
        }

        // Method to remove an element from the camera list.
        //
        private void RemoveCamera(OzC_CameraDevice camera)
        {
            if (camera == null || _cameras == null)
            {
                return;
            }
            OzGPC gpc;
            if (!_cameras.TryGetValue(camera, out gpc))
            {
                return;
            }
            // The entry is removed from the map and its click handler unhooked before the item is
            // taken out of the list.
            _cameras.Remove(camera);
            gpc.JS.OnClick -= Camera_OnClick;
            _cameraLeftList.Remove(gpc, true);
            // If the deleted camera was shown, the right pane is cleared and the selection is
            // dropped, so a later load will not reselect it.
            if (_selectedCamera == camera)
            {
                DisposeRightContent();
                _selectedCamera = null;
                _selectedGPC = null;
                RightBox.Refresh();
            }
        }

        // Updates the camera list after a connection changes.
        //
        private void UpdateCameraList(
            IList<OzC> cameras,
            OzUpdateEventType type,
            bool isRefresh = false)
        {
            // Returns while no list has been built yet, for example when an add event arrives
            // before the first page load or after DisposeCameraList.
            if (_cameraLeftList == null || _cameras == null || cameras == null)
            {
                return;
            }

            // While the flag is set the placeholder label is the list's only item, so Clear
            // removes just that label before real items are added.
            if (_noCameraFound)
            {
                _cameraLeftList.Clear();
                _noCameraFound = false;
            }

            // Set for deleted cameras as well, so it means "the list may have changed", not only
            // that something was added.
            bool isAdded = false;
            foreach (var item in cameras)
            {
                var camera = item as OzC_CameraDevice;
                if (camera == null)
                    continue;

                switch (type)
                {
                    case OzUpdateEventType.Added:
                        AddCamera(camera);
                        break;
                    case OzUpdateEventType.Deleted:
                        RemoveCamera(camera);
                        break;
                }
                isAdded = true;
            }

            // Shows the placeholder whenever the list ends up empty. For example, deleting the
            // last camera removes its item and then adds the label.
            if (_cameraLeftList.Count == 0)
            {
                var noCameraLabel = _cameraLeftList.Add_Label("No camera found.", "auto", "auto");
                noCameraLabel.CSS.Box.MarginLeft = "5px";
                noCameraLabel.CSSUpdate();
                _noCameraFound = true;
            }

            // No refresh happens when the update held no cameras. During InitCameraList, isRefresh
            // is false anyway.
            if (isAdded && isRefresh)
            {
                _cameraLeftList.Refresh();
            }
        }

        // Creates an GPC for the camera list's display element.
        //
        private OzGPC CreateCameraListItem(OzC_CameraDevice camera)
        {
            var container = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
            };
            container.AddClass("CameraListItem");

            var vertical = new OzGPC_List()
            {
                ItemDistance = "3px"
            };
            var lbl_name = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(camera.Name, 20));
            lbl_name.Bold = true;
            var lbl_type = new OzGPC_TypeWithDescription(camera);
            vertical.AddItems(lbl_name, lbl_type);

            var img_status = new OzGPC_ConnectionStatusIndicationLed(camera);
            var img_thumbnail = new OzGPC_CameraThumbnail_Mini(camera);
            // Left to right, each item holds the status LED, the mini thumbnail, then the bold
            // name stacked above the type description.
            container.AddItems(img_status, img_thumbnail, vertical);
            return container;
        }

        // Disposes the camera list, and removes the event handlers.
        //
        private void DisposeCameraList()
        {
            if (_cameraLeftList == null)
                return;
            // Handlers are removed through a copy of the items before the list itself is disposed.
            var cameras = _cameraLeftList.ItemsCopy;
            if (cameras != null)
            {
                foreach (var camera in cameras)
                {
                    camera.JS.OnClick -= Camera_OnClick;
                }
            }
            _cameraLeftList.Dispose();
            // Nulling the list makes UpdateCameraList return early until InitCameraList builds a
            // new one.
            _cameraLeftList = null;
        }

        // GPC destructor.
        //
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                // Checked again under the lock so concurrent Dispose calls unhook and dispose only
                // once.
                if (IsDisposed)
                {
                    return;
                }

                // Remove connection event handlers.
                OzConnectionManager.Instance.OnItemAdded -= Instance_OnItemAdded;
                OzConnectionManager.Instance.OnItemDeleted -= Instance_OnItemDeleted;

                // Dispose camera list elements.
                DisposeCameraList();
                // The right pane's content is not part of the left list, so it is disposed
                // separately.
                DisposeRightContent();

                base.Dispose();
            }
        }

        // Updates the displayed camera if another camera has been selected.
        //
        private void SelectCamera(OzC_CameraDevice camera, OzGPC gpc, bool isRefresh = false)
        {
            // Disposes the old right-pane content first, then moves the highlight class from the
            // old item to the new one.
            DisposeRightContent();
            _selectedCamera = camera;
            if (_selectedGPC != null)
            {
                _selectedGPC.RemoveClass("CameraListItemSelected");
                if (isRefresh)
                    _selectedGPC.RefreshClass();
            }
            _selectedGPC = gpc;
            _selectedGPC.AddClass("CameraListItemSelected");

            var lbl_opt = new OzGPC_Label(camera.Name)
            {
                Class = "CameraLeftListCaption",
            };
            this.RightBox.CaptionLeft.Content = lbl_opt;
            var bt_details = new OzGPC_Button_Details(camera);
            bt_details.CSS.Box.MarginTop = "5px";
            bt_details.CSS.Text.FontSize = "14px";
            bt_details.CSSUpdate();
            this.RightBox.CaptionRight.Content = bt_details;
            // The right pane shows an OzGPC_Camera_Test for the camera, with the name and the
            // details button in its caption.
            this.RightBox.Main.Content = new OzGPC_Camera_Test(camera);
            // Without a refresh only server state changes. IndexB relies on the render that
            // follows instead.
            if (isRefresh)
            {
                RightBox.Refresh();
                _selectedGPC.RefreshClass();
            }
        }

        // Method to clean up the current content of the right window.
        //
        private void DisposeRightContent()
        {
            // Caption.left
            if (RightBox.CaptionLeft.Content != null)
            {
                RightBox.CaptionLeft.Content.Dispose();
                RightBox.CaptionLeft.Content = null;
            }
            // Caption.right
            if (RightBox.CaptionRight.Content != null)
            {
                RightBox.CaptionRight.Content.Dispose();
                RightBox.CaptionRight.Content = null;
            }
            // Main
            if (RightBox.Main.Content == null)
                return;
            // Main content is disposed and cleared only when it is an OzGPC_CameraViewer. Any
            // other content stays until the next assignment replaces it.
            var cameraViewer = RightBox.Main.Content as OzGPC_CameraViewer;
            if (cameraViewer == null)
                return;
            cameraViewer.Dispose();
            RightBox.Main.Content = null;
        }
    }
}

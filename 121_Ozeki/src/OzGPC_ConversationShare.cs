/*
 * Shows a share icon. Each click looks up the current device for the stored connection and raises
 * OnShowContent with a settings panel: a share checkbox, a password box, and Ok and Back buttons.
 * Ok shares or unshares through the device's OzPowerShare, creating that power first when a power
 * selector is available. Back, Ok and the device's share events all end in BackToTheConversation,
 * which raises OnHideContent. The panel and the event subscriptions are rebuilt only when the
 * looked-up device object changes.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ConversationShare : OzGPC_Image
    {
        /// <summary>
        /// Carries the panel to display. The subscriber decides where it appears.
        /// </summary>
        public event EventHandler<OzEventArgs<OzGPC>> OnShowContent;

        private void callOnShowContent(OzGPC gpc)
        {
            OnShowContent.Raise(this, new OzEventArgs<OzGPC>(gpc));
        }

        public event EventHandler OnHideContent;

        private void callOnHideContent()
        {
            OnHideContent.Raise(this);
        }

        /// <summary>
        /// The device that the panel and event subscriptions currently belong to. It stays null
        /// until the first click.
        /// </summary>
        private OzC _device;
        /// <summary>
        /// Kept from the constructor. Only its ID is used, to look up the device on each click.
        /// </summary>
        private OzC _C;
        private OzGPC_CheckBox _shareCb;
        private OzGPC_Button _okBtn;
        private OzGPC_List _shareList;
        private OzGPC_Button _backbutton;
        private OzGPC_PasswordBoxSimple _sharePassword;

        public const string IdParameter = "deviceId";
        public const string UrlParameter = "backUrl";

        /// <summary>
        /// Sizes the icon to 32px and pushes it to the right with an auto left margin. InitScript
        /// runs before JS.OnClick is hooked; that handler receives the click on the server with
        /// Ajax arguments.
        /// </summary>
        public OzGPC_ConversationShare(OzC friend, string iconPath = "Share_grey.svg")
            : base(iconPath)
        {
            _C = friend;
            Class = "share-icon";
            CSS.Box.MarginLeft = "auto";
            CSS.Box.MarginRight = "5px";
            CSS.Box.Height = "32px";
            CSS.Box.Width = "32px";
            CSSUpdate();
            JS.Script.InitScript();
            JS.OnClick += ShareIcon_OnClick;
        }

        /// <summary>
        /// Releases the share panel controls and detaches the device event subscriptions.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Unsubscribing comes first, so device events stop reaching this object before its
            // panel is released.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                DeviceUnsubscribe();
                disposeShareList();
                base.Dispose();
            }
        }

        /// <summary>
        /// Each button's handler is detached before the button is disposed, and every field is
        /// nulled. This lets the method run again, as ShareIcon_OnClick does before rebuilding the
        /// panel.
        /// </summary>
        private void disposeShareList()
        {
            if (_okBtn != null)
            {
                if (_okBtn.JS != null)
                {
                    _okBtn.JS.OnClick -= OkBtn_OnClick;
                }
                _okBtn.Dispose();
                _okBtn = null;
            }
            if (_backbutton != null)
            {
                if (_backbutton.JS != null)
                {
                    _backbutton.JS.OnClick -= BackBtn_OnClick;
                }
                _backbutton.Dispose();
                _backbutton = null;
            }
            if (_shareCb != null)
            {
                _shareCb.Dispose();
                _shareCb = null;
            }
            if (_shareList != null)
            {
                _shareList.Dispose();
                _shareList = null;
            }
        }

        private void ShareIcon_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            // The device is fetched fresh on every click. If no device is found for the ID,
            // nothing is shown.
            OzC device = OzConnectionManager.Instance[_C.ID];
            if (device == null)
            {
                return;
            }

            // This is a reference comparison. A different device object moves the subscriptions to
            // it and rebuilds the panel. The same object reuses the existing panel and its
            // controls.
            if (_device != device)
            {
                DeviceUnsubscribe();
                _device = device;

                // Both events go to one handler, so any share or unshare on the device closes the
                // panel.
                if (_device.PowerHost.HasPower<OzPowerShare>())
                {
                    _device.PowerHost.GetPower<OzPowerShare>().OnShared +=
                        _device_OnShared;
                    _device.PowerHost.GetPower<OzPowerShare>().OnUnShared +=
                        _device_OnShared;
                }

                if (_shareList != null)
                {
                    disposeShareList();
                }
                // _device must already be assigned here, because CreateGeneralList reads its share
                // state from _device.
                _shareList = CreateShareGui(_device);
            }
            this.RefreshStyle();

            callOnShowContent(_shareList);
        }

        /// <summary>
        /// Stacks the settings group above the button row.
        /// </summary>
        private OzGPC_List CreateShareGui(OzC device)
        {
            OzGPC_List content = new OzGPC_List();
            OzGPC generalList = CreateGeneralList();
            content.AddItems(generalList,
                CreateShareButtons());
            return content;
        }

        private OzGPC CreateGeneralList()
        {
            OzGPC_List shareList = new OzGPC_List() { ItemDistance = "10px" };
            OzGPC_List shareListContent = new OzGPC_List() { ItemDistance = "8px" };
            OzGPC_GroupBox shareListGroup = new OzGPC_GroupBox("Share settings", shareListContent);

            OzGPC_List shareListOption = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            shareListOption.CSS.Box.AlignItems = BoxAlignItems.Center;
            shareListOption.CSSUpdate();
            shareListContent.Add(shareListOption);
            shareListContent.Add(new OzGPC_Label(
                "Please provide a password to share this connection"));

            _shareCb = new OzGPC_CheckBox("shareCb");
            OzGPC_Label shareLabel = new OzGPC_Label("Share this connection");
            shareListOption.AddItems(
                _shareCb,
                shareLabel);

            OzGPC_List passwordList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px"
            };
            passwordList.CSS.Box.AlignItems = BoxAlignItems.Center;
            passwordList.CSSUpdate();
            OzGPC_Label passwordLabel = new OzGPC_Label("Password:");
            passwordLabel.Bold = true;
            _sharePassword = new OzGPC_PasswordBoxSimple();
            _sharePassword.CSS.Box.Width = "100px";
            _sharePassword.CSSUpdate();
            passwordList.AddItems(
                passwordLabel,
                _sharePassword);

            shareListContent.Add(passwordList);

            // Pre-fills the controls from the current share state. Without an OzPowerShare, the
            // checkbox and password box keep their defaults.
            if (_device.PowerHost.HasPower<OzPowerShare>())
            {
                OzPowerShare share = _device.PowerHost.GetPower<OzPowerShare>();
                _shareCb.Check(share.IsShared(), null);
                _sharePassword.SetValue(share.SharePassword());
            }

            shareList.Add(shareListGroup);
            return shareList;
        }

        /// <summary>
        /// The buttons are also kept in fields, so disposeShareList can detach their handlers.
        /// </summary>
        private OzGPC CreateShareButtons()
        {
            _okBtn = new OzGPC_Button("Ok");
            _okBtn.JS.OnClick += OkBtn_OnClick;
            _okBtn.Class = "OzBlueControlButton OzControlButton";
            _okBtn.CSS.Box.MinHeight = "30px";
            _okBtn.CSSUpdate();

            _backbutton = new OzGPC_Button("Back");
            _backbutton.JS.OnClick += BackBtn_OnClick;
            _backbutton.Class = "OzBlueControlButton OzControlButton";
            _backbutton.CSS.Box.MinHeight = "30px";
            _backbutton.CSSUpdate();

            OzGPC_List buttons = new OzGPC_List();
            buttons.Orientation = OzListItemType.Horizontal;
            buttons.ItemDistance = "10px";
            buttons.CSS.Box.PaddingTop = "10px";
            buttons.CSS.Box.Margin = "auto";
            buttons.CSSUpdate();
            buttons.AddItems(_okBtn, _backbutton);

            return buttons;
        }

        private void BackBtn_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            BackToTheConversation();
        }

        private void OkBtn_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            if (_device == null)
            {
                return;
            }

            // When checked, the method makes sure a share power exists, then shares with the typed
            // password. HasPower is tested again because createSharePower may create nothing. When
            // unchecked, it unshares only if a share power already exists and never creates one.
            if (_shareCb.Checked)
            {
                // Create a new power for sharing
                createSharePower();
                if (_device.PowerHost.HasPower<OzPowerShare>())
                {
                    _device.PowerHost.GetPower<OzPowerShare>().Share(_sharePassword.Value);
                }
            }
            else
            {
                if (_device.PowerHost.HasPower<OzPowerShare>())
                {
                    _device.PowerHost.GetPower<OzPowerShare>().UnShare();
                }
            }

            BackToTheConversation();
        }

        /// <summary>
        /// Returns early when the power already exists. It also returns early when there is no
        /// power selector; in that case Ok leaves the device unshared.
        /// </summary>
        private void createSharePower()
        {
            if (_device.PowerHost.HasPower<OzPowerShare>())
            {
                return;
            }

            if (!_device.PowerHost.HasPower<OzPowerPowerSelector>())
            {
                return;
            }
            _device.PowerHost.GetPower<OzPowerPowerSelector>().CreatePower(typeof(OzPowerShare));
        }

        /// <summary>
        /// Removes both subscriptions from the current device. If the device no longer has a share
        /// power, nothing is removed.
        /// </summary>
        private void DeviceUnsubscribe()
        {
            if (_device == null)
            {
                return;
            }

            if (_device.PowerHost.HasPower<OzPowerShare>())
            {
                _device.PowerHost.GetPower<OzPowerShare>().OnShared -= _device_OnShared;
                _device.PowerHost.GetPower<OzPowerShare>().OnUnShared -= _device_OnShared;
            }
        }

        /// <summary>
        /// Drops the FlexFlow rule from the icon's box style and refreshes the style. It then
        /// raises OnHideContent so the subscriber can hide the panel.
        /// </summary>
        public void BackToTheConversation()
        {
            this.CSS.Box.RemoveCSS(BoxPropertiesEnum.FlexFlow);
            RefreshStyle();
            callOnHideContent();
        }

        /// <summary>
        /// Handles both OnShared and OnUnShared, so any change in share state closes the panel.
        /// </summary>
        private void _device_OnShared(object sender, EventArgs e)
        {
            BackToTheConversation();
        }
    }
}

/*
 * Tray-menu control that receives gamepad events posted back by its page scripts and passes them
 * to the owning OzC_BrowserGamepad. Each client action is checked for its required parameters, and
 * the browser's device name is normalised into an ID. AddOrFindGamepad then returns the per-device
 * OzC_Gamepad, which receives a connect flag, button presses and releases, or axis changes. Button
 * and axis events also carry the browser session ID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The purpose of this class is to show the 
    /// <see cref="OzC_BrowserGamepad"/> tray menu and 
    /// the <see cref="OzGPC_ConnectionTrayIcon"/> control in the UI.
    /// </summary>
    public class OzGPC_BrowserGamepad : OzGPC_ConnectionTrayIcon
    {
        /// <summary>
        /// Owning connection. Every accepted event reaches it through AddOrFindGamepad.
        /// </summary>
        private OzC_BrowserGamepad _browserGamepad;

        /// <inheritdoc/>
        protected override List<OzHtmlHead> HeadElements()
        {
            // These scripts come after the base head elements. The constructor's OnLoad calls
            // GamepadOnload with this control's ID.
            var elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("Gamepad.js"));
            elements.Add(new OzHtmlHead_Script("GamepadOnload.js"));

            return elements;
        }

        /// <summary>
        /// Creates an instance of <see cref="OzGPC_BrowserGamepad"/>
        /// </summary>
        /// <param name="browserGamepad"></param>
        public OzGPC_BrowserGamepad(OzC_BrowserGamepad browserGamepad)
            : base(browserGamepad)
        {
            _browserGamepad = browserGamepad;
            OnLoad = $"GamepadOnload('{ID}')";
        }

        /// <inheritdoc/>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string sessionID = request.Session.ID;

            Dictionary<string, string> list = request.RequestParamList;

            // Actions other than "Gamepad" are ignored. Device and Index must both be present and
            // non-empty, and Index must parse as an int for the call below.
            if (!list.TryGetValue("ca", out var clientAction) || clientAction != "Gamepad")
            {
                return;
            }

            if (!list.TryGetValue("Device", out var deviceID) || string.IsNullOrEmpty(deviceID))
            {
                return;
            }

            if (!list.TryGetValue("Index", out var index) || string.IsNullOrEmpty(index))
            {
                return;
            }

            OzGamepadState gamepadState = null;
            // State is optional. If it is given, it must deserialize to a non-null object; the
            // JSON text "null" yields null and the request is dropped. Without State, null is
            // passed on.
            if (list.TryGetValue("State", out var gamepadStateValue) && !string.IsNullOrEmpty(gamepadStateValue))
            {
                gamepadState = JsonConvert.DeserializeObject<OzGamepadState>(gamepadStateValue);

                if (gamepadState == null)
                {
                    return;
                }
            }

            string gamepadUniqueID = DeviceID(deviceID);

            OzC_Gamepad gamepad = _browserGamepad.AddOrFindGamepad(gamepadUniqueID, int.Parse(index), gamepadState);

            // A Connect value ends the request here, so button or axis values sent with it are not
            // applied. Only the exact string "true" counts as connected.
            if (list.TryGetValue("Connect", out string connected) && !string.IsNullOrEmpty(connected))
            {
                gamepad.Connected = connected == "true";

                return;
            }


            // Press, release and axis updates are independent of each other, and one request may
            // apply all three in this order.
            if (list.TryGetValue("BtnOn", out string buttonOn) && !string.IsNullOrEmpty(buttonOn))
            {
                gamepad.ButtonOn(buttonOn, sessionID);
            }

            if (list.TryGetValue("BtnOff", out string buttonOff) && !string.IsNullOrEmpty(buttonOff))
            {
                gamepad.ButtonOff(buttonOff, sessionID);
            }

            // An axis change needs both the axis name and its value.
            if (list.TryGetValue("Axis", out string axis) && !string.IsNullOrEmpty(axis) &&
                list.TryGetValue("Value", out string axisValue) && !string.IsNullOrEmpty(axisValue))
            {
                gamepad.AxesChange(axis, axisValue, sessionID);
            }
        }

        /// <inheritdoc/>
        protected override OzGPC CreateIcon()
        {
            var imgIcon = new OzGPC_Image("MoveFinger_TypeIcon.svg");

            imgIcon.CSS.Box.Width = "29px";
            imgIcon.CSS.Box.Height = "29px";

            imgIcon.CSSUpdate();
            return imgIcon;
        }

        /// <summary>
        /// Builds the gamepad key from the browser's device name, lowercased first, so names that
        /// differ only in case map to the same gamepad.
        /// </summary>
        private string DeviceID(string id)
        {
            id = id.ToLower();

            string startOffset = "vendor:";
            int indexOfIDPart = id.IndexOf(startOffset);

            // return whole string,
            // if vendor not present - safety case
            if (indexOfIDPart == -1)
            {
                // Without "vendor:", the cleaned-up name itself is the key. For example,
                // "Wireless-Gamepad 2" becomes "wirelessgamepad 2", then "wireless 2".
                return id.Replace("-", string.Empty)
                    .Replace("gamepad", string.Empty)
                    .Replace("usb", string.Empty)
                    .Trim();
            }

            // Everything after "vendor:" is kept, with "product:", spaces, "usb" and ")" removed.
            // For example, "usb gamepad (vendor: 0079 product: 0011)" becomes "GamePad_00790011".
            var operatingSystem = id.Substring(indexOfIDPart + startOffset.Length)
                .Replace("product:", string.Empty)
                .Replace(" ", string.Empty)
                .Replace("usb", string.Empty)
                .Replace(")", string.Empty);

            return "GamePad_" + operatingSystem.Trim();
        }
    }
}

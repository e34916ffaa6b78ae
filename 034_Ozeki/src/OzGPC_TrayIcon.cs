/*
 * Web page version of the tray icon: a list control holding the app's icon image, with a status
 * hint popup created on first use. Only clicking, changing the image and showing status hints do
 * anything here. The taskbar, popup menu, balloon and release members have empty bodies, and of
 * the events only OnLeftClick is raised.
 */
using System;

namespace Ozeki
{
    public class OzGPC_TrayIcon : OzGPC_List, IOzTrayIcon
    {
        private OzGPC_StatusHint _statusHint;

        public OzApp App { get; private set; }

        /// <summary>
        /// Created and added on first read, then refreshed so the page receives it; later reads
        /// return the same popup.
        /// </summary>
        public OzGPC_StatusHint StatusHint
        {
            get
            {
                if (_statusHint != null)
                    return _statusHint;

                _statusHint = new OzGPC_StatusHint();
                Add(_statusHint);
                Refresh();
                return _statusHint;
            }
        }

        public OzGPC_Image TrayIconImg { get; private set; }

        public event EventHandler OnLeftClick;
        public event EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
        public event EventHandler<OzEventArgs<bool>> OnTaskBarIconVisibilityChanged;
        public event EventHandler OnSecondInstanceAttemptOccured;
        public event EventHandler<OzEventArgs<object>> OnTrayIconChanged;
        public event EventHandler<OzEventArgs<int>> OnTaskBarIconBlink;
        public event EventHandler<OzTaskBarWindowBlinkEventArgs> OnTaskBarFriendBlink;
        public event EventHandler<OzEventArgs<string>> OnTaskbarIconHighlight;
        public event EventHandler<OzEventArgs<string>> OnTaskbarIconUnhighlight;
        public event EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;

        public OzGPC_TrayIcon()
        {
        }

        /// <summary>
        /// Only this constructor sets App and builds the image; Initialize reads App.Icon, so App
        /// must be set before it runs.
        /// </summary>
        public OzGPC_TrayIcon(OzApp app)
        {
            App = app;
            Initialize();
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            OzEventPropagation propagation = base.CallOnClick(e);
            if (propagation == OzEventPropagation.Kill)
                return propagation;

            // Raised after base click handling, and skipped when that handling kills propagation.
            OnLeftClick.Raise(this, e, null);
            return propagation;
        }

        public void ChangeIconTo(string png)
        {
            TrayIconImg.Src = png;
            TrayIconImg.Refresh();
        }

        /// <summary>
        /// Converts a native icon to a base64 source; it does nothing when no image wrapper is
        /// registered or the conversion gives an empty string.
        /// </summary>
        public void ChangeIconTo(object icon)
        {
            if (OzImageWrapper.Instance == null)
                return;

            string base64 = OzImageWrapper.Instance.ConvertIconToBase64(icon);
            if (string.IsNullOrEmpty(base64))
                return;

            TrayIconImg.Src = base64;
            TrayIconImg.Refresh();
        }

        public void Initialize()
        {
            // Each call adds another image and replaces TrayIconImg, so calling it twice leaves
            // two images in the list.
            TrayIconImg = new OzGPC_Image(App.Icon);
            Add(TrayIconImg, "28px", "28px");
        }

        public void ShowStatusHint(params OzTrayStatusHint[] messages)
        {
            if (StatusHint == null)
                return;

            StatusHint.ShowHint(messages);
        }

        public void AddPopupMenuItem(string text, string imgPath = "", bool checkable = false, bool isChecked = false)
        {
        }

        public void AddPopupMenuSeparator()
        {
        }

        public void BlinkOnTaskBar(int count)
        {
        }

        public void BlinkWindowOnTaskBar(string windowID, int count)
        {
        }

        public void HideOnTaskBar()
        {
        }

        public void HighlightOnTaskBar()
        {
        }

        public void HighlightOnTaskBar(string windowID)
        {
        }

        public void ReleaseTrayIcon()
        {
        }

        public void SetOverlayIcon(int count)
        {
        }

        public void ShowBalloonHint(string text)
        {
        }

        public void ShowOnTaskBar()
        {
        }

        public void UnhighlightOnTaskBar()
        {
        }

        public void UnhighlightOnTaskBar(string windowID)
        {
        }

        public void RemovePendingStatusHints()
        {
        }
    }
}

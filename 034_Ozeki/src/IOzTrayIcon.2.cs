/*
 * Declares the contract a tray icon provider fulfils: changing the icon, showing, blinking and
 * highlighting it on the taskbar, overlay counts, balloon and status hints, a popup menu, and
 * events raised back to the host. OzFeatureTrayIcon creates one provider by reflection, calls
 * Initialize when it starts and ReleaseTrayIcon when it stops. OzGPC_TrayIcon implements it as a
 * web control.
 */
using System;

namespace Ozeki
{
    public interface IOzTrayIcon
    {
        void Initialize();
        void Dispose();
        /// <summary>
        /// OzGPC_TrayIcon assigns this string directly as the image source.
        /// </summary>
        void ChangeIconTo(string png);
        void ShowOnTaskBar();
        void HideOnTaskBar();
        void BlinkOnTaskBar(int count);
        void BlinkWindowOnTaskBar(string windowID, int count);
        void HighlightOnTaskBar();
        void UnhighlightOnTaskBar();
        void HighlightOnTaskBar(string windowID);
        void UnhighlightOnTaskBar(string windowID);
        void SetOverlayIcon(int count);
        /// <summary>
        /// Takes plain text, unlike ShowStatusHint, which takes structured OzTrayStatusHint
        /// messages.
        /// </summary>
        void ShowBalloonHint(string text);
        /// <summary>
        /// The given messages are shown right from the tray icon.
        /// </summary>
        void ShowStatusHint(params OzTrayStatusHint[] messages);
        /// <summary>
        /// Menu items are identified by their text, which EnablePopupMenuItem and
        /// ChangePopupMenuItemChecked use later to find them.
        /// </summary>
        void AddPopupMenuItem(string text, string imgPath = "", bool checkable = false, bool isChecked = false);
        void AddPopupMenuSeparator();
        void EnablePopupMenuItem(string text, bool enabled);
        void ChangePopupMenuItemChecked(string text, bool enabled);
        void ReleaseTrayIcon();

        event EventHandler OnLeftClick;
        event EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
        event EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;
        event EventHandler<OzEventArgs<bool>> OnTaskBarIconVisibilityChanged;
        event EventHandler<OzEventArgs<OzWmSecondInstanceWParam>> OnSecondInstanceAttemptOccured;
        void RemovePendingStatusHints();
        /// <summary>
        /// OzGPC_TrayIcon converts the object to a base64 string through OzImageWrapper and ignores
        /// it when conversion yields nothing.
        /// </summary>
        void ChangeIconTo(object icon);
        event EventHandler<OzEventArgs<object>> OnTrayIconChanged;
        event EventHandler<OzEventArgs<int>> OnTaskBarIconBlink;
        event EventHandler<OzTaskBarWindowBlinkEventArgs> OnTaskBarFriendBlink;
        event EventHandler<OzEventArgs<string>> OnTaskbarIconHighlight;
        event EventHandler<OzEventArgs<string>> OnTaskbarIconUnhighlight;
    }
}

/*
 * Contract for a tray icon provider that the tray feature creates by reflection and then drives.
 * The provider can swap the icon image, show status hints, manage taskbar state and build a popup
 * menu. It reports user actions back through its events.
 */
using System;

namespace Ozeki
{
    public interface IOzTrayIcon
    {
        void Initialize();
        void Dispose();
        /// <summary>
        /// Takes an image path or source string; the object overload below takes a native icon
        /// value instead.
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
        void ShowBalloonHint(string text);
        /// <summary>
        /// Accepts several hints at once so they appear together in one popup.
        /// </summary>
        void ShowStatusHint(params OzTrayStatusHint[] messages);
        void AddPopupMenuItem(string text, string imgPath = "", bool checkable = false, bool isChecked = false);
        void AddPopupMenuSeparator();
        /// <summary>
        /// Called by the tray feature when it stops, to give up the icon.
        /// </summary>
        void ReleaseTrayIcon();
        event EventHandler OnLeftClick;
        event EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
        event EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;
        event EventHandler<OzEventArgs<bool>> OnTaskBarIconVisibilityChanged;
        event EventHandler OnSecondInstanceAttemptOccured;
        void RemovePendingStatusHints();
        void ChangeIconTo(object icon);
        event EventHandler<OzEventArgs<object>> OnTrayIconChanged;
        event EventHandler<OzEventArgs<int>> OnTaskBarIconBlink;
        event EventHandler<OzTaskBarWindowBlinkEventArgs> OnTaskBarFriendBlink;
        event EventHandler<OzEventArgs<string>> OnTaskbarIconHighlight;
        event EventHandler<OzEventArgs<string>> OnTaskbarIconUnhighlight;
    }
}

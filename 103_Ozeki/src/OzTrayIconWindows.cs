using Ozeki.Libs.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace Ozeki;

/// <summary>
/// Wraps the WPF tray window and re-raises its events. Dispose and the icon methods assume
/// Initialize has run and Form is set.
/// </summary>
public class OzTrayIconWindows : IOzTrayIcon
{
    public OzFormTrayIconWPF Form;
    OzStatusHintWPF _statusHintBox;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool DestroyIcon(IntPtr handle);

    bool _initialized;
    ManualResetEvent _started;
    #region IOzTrayIcon MEMBERS
    /// <summary>
    /// Initialize the container of the context menu member. 
    /// </summary>
    public void Initialize()
    {
        // Initialize runs once. A second call returns at once, even if the first attempt failed
        // inside initializeInThread.
        if (_initialized) return;
        _initialized = true;

        _started = new ManualResetEvent(false);
        // WPF windows need an STA thread. If the caller is not STA, the window is built on a new
        // STA thread and the caller blocks until it is created.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            initializeInThread();
        }
        else
        {
            var thread = new Thread(() =>
            {
                initializeInThread();
                Dispatcher.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The wait ends only because initializeInThread always calls Set, including after an
            // exception.
            _started.WaitOne();
        }
    }
    /// <summary>
    /// Occurs when a left-click on the taskbar icon is performed. 
    /// </summary>
    public event EventHandler OnLeftClick;

    void initializeInThread()
    {
        // Any exception while creating the window or hint box is swallowed, so Form or
        // _statusHintBox may stay null afterwards.
        try
        {
            Form = new OzFormTrayIconWPF();
            Form.OnSecondInstanceAttemptOccured += Form_OnSecondInstanceAttemptOccured;
            Form.OnLeftClick += Form_OnLeftClick;
            Form.OnPopupMenuItemSelected += Form_OnPopupMenuItemSelected;
            Form.OnPopupMenuItemChecked += Form_OnPopupMenuItemChecked;
            _statusHintBox = new OzStatusHintWPF();
            _statusHintBox.OnSelectionChanged += _statusHintBox_OnSelectionChanged;
        }
        catch
        {
        }
        // This must come after the try/catch; otherwise a failed construction would leave
        // Initialize blocked forever on WaitOne.
        _started.Set();
    }

    private void Form_OnSecondInstanceAttemptOccured(object sender, OzEventArgs<OzWmSecondInstanceWParam> e)
    {
        CallOnSecondInstanceAttemptOccured(e);
    }

    private void _statusHintBox_OnSelectionChanged(object sender, OzStatusHintSelectedEventArgs e)
    {
        CallOnStatusHintSelected(e);
    }
    #region Methods called by the form
    void Form_OnPopupMenuItemSelected(object sender, OzEventArgs<string> e)
    {
        CallOnPopupMenuItemSelected(e.Item);
    }

    void Form_OnPopupMenuItemChecked(object sender, OzMenuItemCheckedEventArgs e)
    {
        CallOnPopupMenuItemChecked(e.Header, e.IsChecked);
    }
    #endregion
    /// <summary>
    /// Dispose IOzTrayIcon container.
    /// </summary>
    public void Dispose()
    {
        // Handlers are detached before Close so that no events are forwarded while the window
        // shuts down.
        Form.OnSecondInstanceAttemptOccured -= Form_OnSecondInstanceAttemptOccured;
        Form.OnPopupMenuItemSelected -= Form_OnPopupMenuItemSelected;
        Form.OnPopupMenuItemChecked -= Form_OnPopupMenuItemChecked;
        Form.OnLeftClick -= Form_OnLeftClick;
        //Destroy the old icon instance. There is a problem when we try to change tray icon to something else (eg: large product counter). The old icon remains on the taskbar, just the hint became larger.
        //The reason for this is that the old icon instance (and its handle) is not destroyed. Same reason applies when the context menu's items turn on/off.
        Form.Dispatcher.Invoke(() => {
            DestroyIcon(this.Form.OzTrayIcon.Icon.Handle);
            Form.Close();
        });
        // After this, methods that use Form throw until Initialize has run on a new instance.
        // Initialize itself will not run again because _initialized stays true.
        Form = null;
    }
    /// <summary>
    /// Change the icon of the OzTrayIcon object, displayed in the notification area.
    /// </summary>
    /// <param name="png">The name of the embedded image resource.</param>
    public void ChangeIconTo(string png)
    {
        // Resource names use dots, so a path such as "Images\tray.png" becomes "Images.tray.png".
        png = png.Replace("\\", ".");
        
        OzEmbeddedResource resource;
        // If the resource is not found, the current icon stays unchanged.
        if (OzEmbeddedResourceManager.Instance.TryGetResource(png, out resource))
        {
            // Use the resource stream
            using (var stream = new MemoryStream(resource.Decompress()))
            {
                Bitmap bitmap = new Bitmap(stream);
                // The previous icon is replaced without its handle being destroyed.
                Form.OzTrayIcon.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
    /// <summary>
    /// Change the icon of the OzTrayIcon object, displayed in the notification area.
    /// </summary>
    /// <param name="icon">Type should be System.Drawing.Icon.</param>
    public void ChangeIconTo(object icon)
    {
        // A value that is not a System.Drawing.Icon becomes null here.
        Form.OzTrayIcon.Icon = icon as Icon;
    }
    /// <summary>
    /// This method set an overlay icon an the top of the TaskbarIcon object. OzekiLogo is default image, On which a blue circle ellipse 
    /// and an instance count is painted. 
    /// </summary>
    /// <param name="count"></param>
    public void SetOverlayIcon(int count)
    {
        var path = Labeling.OzekiLogo;
        OzEmbeddedResource resource;
        if (OzEmbeddedResourceManager.Instance.TryGetResource(path, out resource))
        {
            using (var stream = resource.GetStream())
            {
                // The same base image is used for both variants below: the notification-area icon
                // and the taskbar overlay.
                Icon icon = System.Drawing.Icon.FromHandle(new Bitmap(stream).GetHicon());

                var newIcon = CreateIcon(true, icon, count);
                ChangeIconTo(newIcon);

                // A positive count sends an overlay badge to listeners. Zero or a negative count
                // sends null, which tells them to remove the badge.
                if (count > 0)
                {
                    var newTrayIcon = CreateIcon(false, icon, count);
                    CallOnTrayIconChanged(newTrayIcon);
                }
                else
                {
                    CallOnTrayIconChanged(null);
                }
            }
        }
    }

    /// <summary>
    /// For the tray, the badge is drawn over the icon and offset to the lower right. Otherwise it
    /// is a bare badge that fills the whole bitmap. For a 16x16 tray icon: circle at (2.67, 2.67),
    /// size 13.3x13.3, font size 6.4.
    /// </summary>
    private Icon CreateIcon(bool isTrayIcon, Icon icon, int count)
    {
        float width = icon.Width;
        float height = icon.Height;

        // A fractional icon size is truncated here. Without the DrawIcon call below, the bitmap
        // starts out transparent.
        Bitmap bitmap = new Bitmap((int)width, (int)height);
        Graphics g = Graphics.FromImage(bitmap);

        RectangleF circle;
        RectangleF text;
        float size;
        if (isTrayIcon)
        {
            circle = new RectangleF(width / 6, height / 6, (width * 0.83f), (height * 0.83f));
            text = new RectangleF(width * 0.09f, height / 6, width, height);
            size = height * 0.4f;
            g.DrawIcon(icon, 0, 0);
        }
        else
        {
            // The overlay badge is the full bitmap, and the text rectangle is 10% wider so the
            // digits sit slightly right of centre.
            circle = new RectangleF(0, 0, width, height);
            text = new RectangleF(0, height * 0.1f, width * 1.1f, height);
            size = height / 2f;
        }
        StringFormat sf = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };
        // With no positive count, nothing is drawn: the tray variant keeps the plain icon, and the
        // overlay stays empty.
        if (count > 0)
        {
            g.FillEllipse(Brushes.MediumBlue, circle);
            g.DrawString(count.ToString(), new Font("Arial", size), Brushes.White, text, sf);
        }
        return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
    }
    /// <summary>
    /// Shows a ballon hint in the notification area.
    /// </summary>
    /// <param name="text">Text to display in the hint.</param>
    public void ShowBalloonHint(string text)
    {
        // The 4000 ms duration is forwarded, but the form ignores it.
        this.Form.ShowBalloonHint(Labeling.ProductTitle, text, 4000);
    }
    /// <summary>
    /// Blinks the taskbar icon.
    /// </summary>
    /// <param name="count"></param>
    public void BlinkOnTaskBar(int count)
    {
        CallOnTaskBarIconBlink(count);
    }
    /// <summary>
    /// Blinks a window thumbnail icon on taskbar hover.
    /// </summary>
    /// <param name="windowID"></param>
    /// <param name="count"></param>
    public void BlinkWindowOnTaskBar(string windowID, int count)
    {
        CallOnTaskBarFriendIconBlink(windowID, count);
    }
    /// <summary>
    /// Shows the taskbar icon.
    /// </summary>
    public void ShowOnTaskBar()
    {
        CallOnTaskBarIconVisibilityChanged(true);
    }
    /// <summary>
    /// Hides the taskbar icon.
    /// </summary>
    public void HideOnTaskBar()
    {
        CallOnTaskBarIconVisibilityChanged(false);
    }
    /// <summary>
    ///Adds a new menu item in the context menu. 
    /// </summary>
    /// <param name="text">The name of the menu item.</param>
    /// <param name="imgPath">Optional. If it is specified the menu item image set according to this path.</param>
    /// <param name="checkable">Optional. Determines whether it is true, the popup menu item turns to checkable menu item. Otherwise simple one.</param>
    public void AddPopupMenuItem(string text, string imgPath = "", bool checkable = false, bool isChecked = false)
    {
        Form.AddPopupMenuItem(text, imgPath, checkable, isChecked);
    }
    /// <summary>
    ///Adds a new menu separator in the context menu.
    /// </summary>
    public void AddPopupMenuSeparator()
    {
        // "-" is the separator marker the form recognises. For the same reason, a real menu item
        // cannot have "-" as its text.
        Form.AddPopupMenuItem("-");
    }
    /// <summary>
    /// Enables a menu item in the context menu.
    /// </summary>
    /// <param name="text">Header of the menu item.</param>
    /// <param name="enabled">If true enabled. Otherwise disabled.</param>
    public void EnablePopupMenuItem(string text, bool enabled)
    {
        Form.EnablePopupMenuItem(text, enabled);
    }
    /// <summary>
    /// Changes the IsChecked property of a check box menu item.
    /// </summary>
    /// <param name="text">Header of the menu item.</param>
    /// <param name="enabled">Value.</param>
    public void ChangePopupMenuItemChecked(string text, bool enabled)
    {
        Form.ChangePopupMenuItemChecked(text, enabled);
    }
    /// <summary>
    /// Displays the highlighted icon on the taskbar.
    /// </summary>
    public void HighlightOnTaskBar()
    {
        // An empty window ID means the application's own taskbar icon. The overloads below pass a
        // specific window ID instead.
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnTaskbarIconHighlight, (object) this, new OzEventArgs<string>(String.Empty), (Action<Exception>) null);
    }
    /// <summary>
    /// Displays the not highlighted icon on the taskbar.
    /// </summary>
    public void UnhighlightOnTaskBar()
    {
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnTaskbarIconUnhighlight, (object) this, new OzEventArgs<string>(string.Empty), (Action<Exception>) null);
    }
    /// <summary>
    /// Displays the highlighted icon on the taskbar. 
    /// </summary>
    public void HighlightOnTaskBar(string windowID)
    {
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnTaskbarIconHighlight, (object) this, new OzEventArgs<string>(windowID), (Action<Exception>) null);
    }
    /// <summary>
    /// Displays the not highlighted icon on the taskbar. 
    /// </summary>
    public void UnhighlightOnTaskBar(string windowID)
    {
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnTaskbarIconUnhighlight, (object) this, new OzEventArgs<string>(windowID), (Action<Exception>) null);
    }
    public void ReleaseTrayIcon()
    {
        // This does nothing after Dispose or if the window was never created.
        if (this.Form == null)
            return;
        // Close has to run on the thread that owns the window, which may be the dedicated STA
        // thread.
        this.Form.Dispatcher.Invoke(() => {
            this.Form.Close();
        });
    }
    public void ShowStatusHint(params OzTrayStatusHint[] messages)
    {
        // The hint box is filled on the main thread. Messages are added in the order given, and an
        // empty array adds nothing.
        ProgramInit.Instance.InvokeAsyncActionOnMainThread(() => {
            foreach (var message in messages)
                _statusHintBox.AddText(message);
        });
    }
    public void RemovePendingStatusHints()
    {
    }
    #endregion
    #region IOzTrayIcon EVENTS
    /// <summary>
    /// Occurs when a menu tiem is selected in the OzTrayIcon popup menu.
    /// </summary>
    public event EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
    /// <summary>
    /// Occurs when a menu tiem is checked or unchecked in the OzTrayIcon popup menu.
    /// </summary>
    public event EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;
    /// <summary>
    /// Occurs when the taskbar icon visibilty changed.
    /// </summary>
    public event EventHandler<OzEventArgs<bool>> OnTaskBarIconVisibilityChanged;
    /// <summary>
    /// Occurs when the taskbar icon should blink.
    /// </summary>
    public event EventHandler<OzEventArgs<int>> OnTaskBarIconBlink;
    public event EventHandler<OzTaskBarWindowBlinkEventArgs> OnTaskBarFriendBlink;
    /// <summary>
    /// Occurs when the tray icon of the app changes.
    /// </summary>
    public event EventHandler<OzEventArgs<object>> OnTrayIconChanged;
    /// <summary>
    /// Occurs on Taskbar icon hover.
    /// </summary>
    public event EventHandler<OzEventArgs<string>> OnTaskbarIconHighlight;
    /// <summary>
    /// Occurs on Taskbar icon un-hover.
    /// </summary>
    public event EventHandler<OzEventArgs<string>> OnTaskbarIconUnhighlight;
    /// <summary>
    /// Occurs when an item selection changes. The status hint box is visible.
    /// </summary>
    public event EventHandler<OzStatusHintSelectedEventArgs> OnStatusHintSelected;
    /// <summary>
    /// Occurs when a second instance of the application attempts to start.
    /// </summary>
    public event EventHandler<OzEventArgs<OzWmSecondInstanceWParam>> OnSecondInstanceAttemptOccured;
    #endregion
    #region Methods submitting events / EventArgs
    void CallOnTaskBarIconVisibilityChanged(bool show)
    {
        OzEventArgsExtension.Raise<OzEventArgs<bool>>(this.OnTaskBarIconVisibilityChanged, (object) this, new OzEventArgs<bool>(show), (Action<Exception>) null);
    }

    void CallOnTrayIconChanged(Icon icon)
    {
        OzEventArgsExtension.Raise<OzEventArgs<object>>(this.OnTrayIconChanged, (object) this, new OzEventArgs<object>((object) icon), (Action<Exception>) null);
    }

    void CallOnPopupMenuItemSelected(string menuItemName)
    {
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnPopupMenuItemSelected, (object) this, new OzEventArgs<string>(menuItemName), (Action<Exception>) null);
    }

    void CallOnPopupMenuItemChecked(string menuItemName, bool isChecked)
    {
        OzEventArgsExtension.Raise<OzMenuItemCheckedEventArgs>(this.OnPopupMenuItemChecked, (object) this, new OzMenuItemCheckedEventArgs(menuItemName, isChecked), (Action<Exception>) null);
    }

    void CallOnTaskBarIconBlink(int count)
    {
        OzEventArgsExtension.Raise<OzEventArgs<int>>(this.OnTaskBarIconBlink, (object) this, new OzEventArgs<int>(count), (Action<Exception>) null);
    }

    void CallOnTaskBarFriendIconBlink(string windowID, int count)
    {
        OzEventArgsExtension.Raise<OzTaskBarWindowBlinkEventArgs>(this.OnTaskBarFriendBlink, (object) this, new OzTaskBarWindowBlinkEventArgs(windowID, count), (Action<Exception>) null);
    }

    void CallOnStatusHintSelected(OzStatusHintSelectedEventArgs e)
    {
        OzEventArgsExtension.Raise<OzStatusHintSelectedEventArgs>(this.OnStatusHintSelected, (object) this, e, (Action<Exception>) null);
    }

    void CallOnSecondInstanceAttemptOccured(OzEventArgs<OzWmSecondInstanceWParam> e)
    {
        OzEventArgsExtension.Raise<OzEventArgs<OzWmSecondInstanceWParam>>(this.OnSecondInstanceAttemptOccured, (object) this, e, (Action<Exception>) null);
    }

    /// <summary>
    /// Left clicks are forwarded on the form's UI thread, not marshalled to the main thread.
    /// </summary>
    void CallOnLeftClick()
    {
        OzEventArgsExtension.Raise(this.OnLeftClick, (object) this, EventArgs.Empty, (Action<Exception>) null);
    }
    #endregion
    #region OzForm Events
    void Form_OnLeftClick(object sender, EventArgs e)
    {
        CallOnLeftClick();
    }
    #endregion
}

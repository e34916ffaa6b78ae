/*
 * Web implementation of IOzTrayIcon: a list control holding a 28×28 image of the app icon and,
 * once first needed, an OzGPC_StatusHint popup. Icon changes, status hints and left clicks are
 * handled here. A left click is passed on as OnLeftClick unless base click handling returns Kill.
 */
namespace Ozeki
{
    public class OzGPC_TrayIcon : OzGPC_List, IOzTrayIcon
    {
        #region Fields

        private OzGPC_StatusHint _statusHint;

        #endregion

        #region Properties

        public OzApp App { get; private set; }

        /// <summary>
        /// The first get creates the popup, adds it as a child and refreshes this control; later
        /// gets return the same instance, so the getter never returns null.
        /// </summary>
        public OzGPC_StatusHint StatusHint
        {
            get
            {
                if (_statusHint != null)
                {
                    return _statusHint;
                }

                _statusHint = new OzGPC_StatusHint();
                Add(_statusHint);
                this.Refresh();

                return _statusHint;
            }
        }

        public OzGPC_Image TrayIconImg { get; private set; }

        #endregion

        #region Events

        public event System.EventHandler OnLeftClick;
        public event System.EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
        public event System.EventHandler<OzEventArgs<bool>> OnTaskBarIconVisibilityChanged;
        public event System.EventHandler<OzEventArgs<OzWmSecondInstanceWParam>> OnSecondInstanceAttemptOccured;
        public event System.EventHandler<OzEventArgs<object>> OnTrayIconChanged;
        public event System.EventHandler<OzEventArgs<int>> OnTaskBarIconBlink;
        public event System.EventHandler<OzTaskBarWindowBlinkEventArgs> OnTaskBarFriendBlink;
        public event System.EventHandler<OzEventArgs<string>> OnTaskbarIconHighlight;
        public event System.EventHandler<OzEventArgs<string>> OnTaskbarIconUnhighlight;
        public event System.EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;

        #endregion

        #region Constructor

        public OzGPC_TrayIcon()
        {
        }

        /// <summary>
        /// Only this constructor sets App and calls Initialize; the parameterless one leaves
        /// TrayIconImg unset.
        /// </summary>
        public OzGPC_TrayIcon(OzApp app)
        {
            App = app;

            Initialize();
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            var baseResult = base.CallOnClick(e);
            if (baseResult == OzEventPropagation.Kill)
            {
                return baseResult;
            }

            OnLeftClick.Raise(this, e);

            return baseResult;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requires TrayIconImg, which only Initialize creates.
        /// </summary>
        public void ChangeIconTo(string png)
        {
            TrayIconImg.Src = png;
            TrayIconImg.Refresh();
        }

        public void ChangeIconTo(object icon)
        {
            // Leaves the icon unchanged when no image wrapper is available or the conversion
            // yields null or an empty string.
            if (OzImageWrapper.Instance == null) { return; }

            string png = OzImageWrapper.Instance.ConvertIconToBase64(icon);

            if (string.IsNullOrEmpty(png))
            {
                return;
            }

            TrayIconImg.Src = png;
            TrayIconImg.Refresh();
        }

        /// <summary>
        /// Reads App.Icon, so App must already be set; the image is added at a fixed 28px by 28px.
        /// </summary>
        public void Initialize()
        {
            TrayIconImg = new OzGPC_Image(App.Icon);
            Add(TrayIconImg, "28px", "28px");
        }

        public void ShowStatusHint(params OzTrayStatusHint[] messages)
        {
            if (StatusHint == null)
            {
                return;
            }

            // Passing several messages shows them together in one popup and restarts its timer
            // once.
            StatusHint.ShowHint(messages);
        }

        public void AddPopupMenuItem(string text, string imgPath = "", bool checkable = false, bool isChecked = false)
        {
            
        }

        public void AddPopupMenuSeparator()
        {
            
        }

        public void EnablePopupMenuItem(string text, bool enabled)
        {
            
        }

        public void ChangePopupMenuItemChecked(string text, bool isChecked)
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

        #endregion
    }
}

/*
 * Shows a topmost popup in the bottom-right corner of the work area that lists tray status hints.
 * AddText adds a hint unless one with the same text is already listed, in which case it may update
 * that hint in place. On the first hint it shows the window, sets a target list height, restarts a
 * 10-second hide countdown and may play an embedded sound. Both timers fire off the UI thread and
 * hand their work to the dispatcher: the grow timer keeps the window anchored while the list
 * reaches its target height, and the hide timer clears the list and hides the window. Hovering
 * pauses the countdown, and clicking a hint or the close label also clears and hides. The hint
 * list is shared between these paths and guarded by _sync.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Media;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    /// <summary>
    /// Interaction logic for OzStatusHintWPF.xaml
    /// </summary>
    public partial class OzStatusHintWPF : Window
    {
        /// <summary>
        /// Bound as the window's DataContext, so it holds the logo bytes and the live hint
        /// collection.
        /// </summary>
        private class ViewModel
        {
            public byte[] LogoImage { get; set; }
            public ObservableCollection<OzTrayStatusHint> StatusHintList { get; set; }

            public ViewModel()
            {
                LogoImage = GetImage("Ozeki2D_24x24.png");
                StatusHintList = new ObservableCollection<OzTrayStatusHint>();
            }

            /// <summary>
            /// Returns the decompressed embedded resource, or null when no resource has that name,
            /// so LogoImage may be null.
            /// </summary>
            private static byte[] GetImage(string png)
            {
                if (OzEmbeddedResourceManager.Instance.TryGetResource(png, out var resource) == true)
                    return resource.Decompress();

                return null;
            }
        }

        /// <summary>
        /// Win32 extended window style bits that Window_Loaded ORs into GWL_EXSTYLE.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,

            WS_EX_TOPMOST = 0x00000008
        }

        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = -20,
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(int dwErrorCode);

        public event EventHandler<OzStatusHintSelectedEventArgs> OnSelectionChanged;

        /// <summary>
        /// One-shot 10-second countdown that clears and hides the popup; Stop followed by Start
        /// restarts the full interval.
        /// </summary>
        private Timer _statusHintTimer;
        /// <summary>
        /// Repeating 30 ms tick that drives Animate until the list reaches _desiredHeight.
        /// </summary>
        private Timer _growAnimationTimer;
        /// <summary>
        /// Height in pixels allowed per hint row when computing _desiredHeight.
        /// </summary>
        private int _defaultListHeight;
        /// <summary>
        /// Last work area used for positioning, so RefreshLocation moves the window only when the
        /// work area has changed.
        /// </summary>
        private Rect _workingArea;
        private int _desiredHeight;

        private readonly object _sync;
        private ViewModel Model;

        public OzStatusHintWPF()
        {
            InitializeComponent();

            Topmost = true;
            ShowInTaskbar = false;

            DataContext = Model = new ViewModel();
            _sync = new object();

            _defaultListHeight = 44;

            xLabel.Visibility = Visibility.Hidden;

            titleLabel.Content = Labeling.ProductTitle;

            _statusHintTimer = new Timer(10000) {AutoReset = false};
            _statusHintTimer.Elapsed += SatusHintTimer_Elapsed;

            _growAnimationTimer = new Timer(30);
            _growAnimationTimer.Elapsed += AnimationTimer_Elapsed;
        }

        /// <summary>
        /// CheckHint returns false when an existing hint has the same Text, and the method then
        /// returns before adding anything. When OverrideExistingText is set, that hint's SubText
        /// and Icon are updated, but the countdown is not restarted and no sound plays.
        /// </summary>
        public void AddText(OzTrayStatusHint msg)
        {
            lock (_sync)
            {
                RefreshLocation();

                foreach (var statusHintItem in Model.StatusHintList)
                {
                    if (CheckHint(msg.Text, msg.SubText, msg.Icon,
                            msg.OverrideExistingText, statusHintItem) == false)
                        return;
                }

                Model.StatusHintList.Add(msg);

                if (Model.StatusHintList.Count == 1)
                {
                    Show();
                }

                if (Model.StatusHintList.Count > 0)
                {
                    // For example, three hints give 44 * 3 = 132 pixels as the target height for
                    // Animate.
                    _desiredHeight = _defaultListHeight * Model.StatusHintList.Count;
                    _growAnimationTimer.Stop();
                    _growAnimationTimer.Start();
                }

                // Each accepted hint restarts the countdown, so the popup stays up for 10 seconds
                // after the most recent addition.
                _statusHintTimer.Stop();
                _statusHintTimer.Start();

                if (msg.Sound)
                {
                    PlaySound();
                }
            }
        }

        private void HintList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the change only removed a selection, so no hint is reported.
            if (e.AddedItems.Count < 1)
            {
                return;
            }

            var selectedItem = e.AddedItems[0] as OzTrayStatusHint;

            var args = new OzStatusHintSelectedEventArgs(selectedItem.Text, selectedItem.SubText, selectedItem.Icon);

            OnSelectionChanged.Raise(this, args);

            if (selectedItem.ItemClickAction != null)
            {
                // The click action is called with a null argument.
                selectedItem.ItemClickAction(null);
            }

            // Clearing and hiding happen after the event and the click action, so handlers still
            // receive the selected hint's values.
            HideAndClear();
        }

        /// <summary>
        /// Runs once the window exists, because WindowInteropHelper.Handle is needed to change its
        /// native extended style.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var wndHelper = new WindowInteropHelper(this);

            // program can't be trashed out of windows
            int exStyle = (int) GetWindowLong(wndHelper.Handle, (int) GetWindowLongFields.GWL_EXSTYLE);
            exStyle |= (int) ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            exStyle |= (int) ExtendedWindowStyles.WS_EX_TOPMOST;
            exStyle |= (int) ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(wndHelper.Handle, (int) GetWindowLongFields.GWL_EXSTYLE, exStyle);
        }

        /// <summary>
        /// Leaving the window restarts the hide countdown that OzStatusHint_MouseEnter paused, and
        /// hides the close label again.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            _statusHintTimer.Start();
            if (xLabel.Visibility == Visibility.Visible)
            {
                xLabel.Visibility = Visibility.Hidden;
            }
        }

        private void OzStatusHint_MouseEnter(object sender, MouseEventArgs e)
        {
            _statusHintTimer.Stop();
            if (xLabel.Visibility == Visibility.Hidden)
            {
                xLabel.Visibility = Visibility.Visible;
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            xLabel.Opacity = 0.8;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            xLabel.Opacity = 0.4;
        }

        private void XLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _statusHintTimer.Stop();
            HideAndClear();
        }

        /// <summary>
        /// Hide runs outside the lock, and only the collection change is guarded, because AddText
        /// and Animate touch the list under _sync.
        /// </summary>
        private void HideAndClear()
        {
            Hide();
            
            lock (_sync)
            {
                Model.StatusHintList.Clear();
            }

            RefreshLocation();
        }

        private void RefreshLocation()
        {
            var scaleFactor = Math.Max(
                System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / SystemParameters.PrimaryScreenWidth,
                System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / SystemParameters.PrimaryScreenHeight);

            // Since _workingArea starts as an empty default Rect, the first call always positions
            // the window. The window sits 5 pixels from the right edge and 2 pixels above the
            // bottom of the work area.
            if (_workingArea != SystemParameters.WorkArea)
            {
                _workingArea = SystemParameters.WorkArea;

                Left = _workingArea.Right - ActualWidth - 5;
                Top = _workingArea.Bottom - ActualHeight - 2;
            }
        }

        /// <summary>
        /// Returns true only when item.Text differs from text. For example, "Connected" against an
        /// existing "Connected" gives false. If overrideExistText is true, the existing item first
        /// takes the new subText and iconPath.
        /// </summary>
        private bool CheckHint(string text, string subText, string iconPath, bool overrideExistText,
            OzTrayStatusHint item)
        {
            var result = true;

            if (item.Text == text)
            {
                if (overrideExistText == false)
                {
                    result = false;
                    return result;
                }

                item.SubText = subText;
                item.Icon = iconPath;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns silently when the sound resource is absent. Any exception from playback is
        /// swallowed, so a sound failure never stops a hint from being added.
        /// </summary>
        private void PlaySound()
        {
            if (OzEmbeddedResourceManager.Instance.TryGetResource("StatusHintSound.wav", out var resource) == false)
            {
                return;
            }

            try
            {
                using (var stream = resource.GetStream())
                {
                    var player = new SoundPlayer(stream);
                    player.Play();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the layout work is sent
        /// to the UI thread.
        /// </summary>
        private void AnimationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            InvokeGui(Animate);
        }

        private void Animate()
        {
            lock (_sync)
            {
                // Stops the tick once the list's rendered height reaches the target, or if the
                // list was cleared in the meantime.
                if (hintList.ActualHeight >= _desiredHeight || Model.StatusHintList.Count == 0)
                {
                    _growAnimationTimer.Stop();
                    return;
                }

                // Re-reads the work area and re-anchors the bottom edge using the current
                // ActualHeight, so the popup extends upward as the list grows.
                _workingArea = SystemParameters.WorkArea;

                Left = _workingArea.Right - ActualWidth - 5;
                Top = _workingArea.Bottom - ActualHeight - 2;
            }
        }
        private void SatusHintTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            InvokeGui(HideAndClear);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the timer thread waits until the action has
        /// finished on the UI thread.
        /// </summary>
        private void InvokeGui(Action a)
        {
            Dispatcher.Invoke(a);
        }

        /// <summary>
        /// Chooses SetWindowLong in a 32-bit process and SetWindowLongPtr in a 64-bit one. A zero
        /// return can be a legitimate previous value, so it throws only when the last Win32 error
        /// is also nonzero, which is why that error is reset first.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            if (IntPtr.Size == 4)
            {
                int tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// Keeps only the low 32 bits without an overflow check; for example, 0x1_0000_0080 becomes
        /// 0x80.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }
    }
}

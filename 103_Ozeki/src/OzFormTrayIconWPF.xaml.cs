/*
 * A WPF window that hosts the taskbar tray icon and its context menu and turns their input into
 * events. Construction sets the tooltip and picks an icon through a chain of fallbacks, and menu
 * items are added later by the owner. Menu clicks and check changes are queued to the program's
 * main thread and raised with the item's header text. A Win32 hook turns second-instance messages
 * into an event. Items are found again by a Name made from the header text with its whitespace
 * removed.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Ozeki.Libs.Win32;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ozeki;

public partial class OzFormTrayIconWPF : Window
{
    /// <summary>
    /// Resource name tried when the labeling logo cannot be loaded as an icon.
    /// </summary>
    private const string TRAY_ICON = "ozekiicon_16x16.ico";

    /// <summary>
    /// Measured in ContextMenu_OnOpened to place the vertical title band, and bound by that band's
    /// TextBlock.
    /// </summary>
    public string ProductFullName { get; set; }

    public OzFormTrayIconWPF()
    {
        InitializeComponent();
        // OzTrayIcon and contextMenu come from the XAML, so InitializeComponent must run before
        // this.
        Initialize();
    }

    public void Initialize()
    {
        ProductFullName = Labeling.ProductTitle;
        OzTrayIcon.ToolTipText = Labeling.ProductTitle;
        OzTrayIcon.Icon = LoadTrayIcon();
        OzTrayIcon.Visibility = Visibility.Visible;
    }

    static Icon LoadTrayIcon()
    {
        // Tries the branded logo, then TRAY_ICON, then the stock application icon, so the result
        // is never null.
        return LoadIcon(Labeling.OzekiLogo)
               ?? LoadIcon(TRAY_ICON)
               ?? SystemIcons.Application;
    }

    static Icon LoadIcon(string name)
    {
        // Only .ico names are loaded here; a null return lets LoadTrayIcon move on to the next
        // candidate.
        if (string.IsNullOrEmpty(name) || !name.EndsWith(".ico", System.StringComparison.OrdinalIgnoreCase))
            return null;

        // Backslash paths become dotted resource names: "a\\b.ico" is looked up as "a.b.ico".
        var normalized = name.Replace("\\", ".");

        try
        {
            // A failure in the resource manager or in Icon construction is swallowed, and the
            // search falls through to the assembly scan.
            if (OzEmbeddedResourceManager.Instance.TryGetResource(normalized, out var res))
            {
                using var stream = res.GetStream();
                return new Icon(stream);
            }
        }
        catch { }

        // Fallback: search loaded assemblies for a manifest resource that ends with the icon name
        var suffix = "." + normalized;
        // The first manifest resource ending in "." + normalized wins. The leading dot keeps
        // "a.b.ico" from matching "xa.b.ico".
        foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
        {
            string[] names;
            try
            {
                // An assembly that throws when listing its resources is skipped.
                names = asm.GetManifestResourceNames();
            }
            catch { continue; }

            foreach (var fullName in names)
            {
                if (fullName.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        using var stream = asm.GetManifestResourceStream(fullName);
                        if (stream != null)
                            return new Icon(stream);
                    }
                    catch { }
                }
            }
        }

        // Not found by the resource manager or in any loaded assembly.
        return null;
    }
    #region WIN32 Messages MultiApp support
    protected override void OnSourceInitialized(System.EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The HWND exists only once the source is initialized, so the hook is added here and not
        // in the constructor.
        HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        source.AddHook(WndProc);
    }
    #endregion
    #region Context Menu

    public void AddPopupMenuItem(string text, string imgPath="", bool checkable=false, bool isChecked = false)
    {
        try
        {
            // "-" is reserved for separators. For a separator, imgPath and the check flags are
            // ignored.
            if (text == "-")
            {
                contextMenu.Items.Add(new Separator());
            }
            else
            {
                MenuItem menuItem = CreateMenuItem(text, checkable, isChecked);

                // The image is optional. A missing resource leaves the item without an icon.
                if (!string.IsNullOrEmpty(imgPath) && OzEmbeddedResourceManager.Instance.TryGetResource(imgPath, out OzEmbeddedResource res))
                {
                    using (var stream = res.GetStream())
                    {
                        BitmapImage bmpImage = new BitmapImage();
                        bmpImage.BeginInit();
                        bmpImage.StreamSource = stream;
                        // OnLoad reads the whole image at EndInit, so the stream can be disposed
                        // when the using block ends.
                        bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                        bmpImage.EndInit();
                        menuItem.Icon = new System.Windows.Controls.Image { Source = bmpImage };
                    }
                }
                contextMenu.Items.Add(menuItem);
            }
        }
        catch
        {
            //Context menu change should not thrown errors.
        }
    }

    MenuItem CreateMenuItem(string text, bool checkable, bool isChecked)
    {
        MenuItem menuItem = new MenuItem();
        menuItem.Click += MenuItem_Click;
        // EnablePopupMenuItem and ChangePopupMenuItemChecked rebuild this same name to find the
        // item. If the result is not a valid WPF element name, the setter throws and the catch in
        // AddPopupMenuItem drops the item.
        menuItem.Name = "menuItem_" + CyneTraStrings.RemoveWhitespace(text);
        // The header text, not the Name, is what the item events report.
        menuItem.Header = text;

        if (checkable)
        {
            menuItem.IsCheckable = true;
            menuItem.IsChecked = isChecked;
            // Only checkable items subscribe to Checked and Unchecked, so plain items raise only
            // the select event.
            menuItem.Checked += MenuItem_Checked;
            menuItem.Unchecked += MenuItem_Unchecked;
        }
        return menuItem;
    }

    void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        var menuItem = sender as MenuItem;
        // The header is read inside the queued action and passed to the main thread as the item's
        // identifier.
        ProgramInit.Instance.InvokeAsyncActionOnMainThread(() => {
            CallOnPopupMenuItemSelected(menuItem.Header as string);
        });
    }
    public event EventHandler<OzEventArgs<string>> OnPopupMenuItemSelected;
    void CallOnPopupMenuItemSelected(string menuItemName)
    {
        OzEventArgsExtension.Raise<OzEventArgs<string>>(this.OnPopupMenuItemSelected, (object)this, new OzEventArgs<string>(menuItemName), (System.Action<System.Exception>)null);
    }

    void MenuItem_Checked(object sender, RoutedEventArgs e)
    {
        var menuItem = sender as MenuItem;
        ProgramInit.Instance.InvokeAsyncActionOnMainThread(() => {
            CallOnPopupMenuItemChecked(menuItem.Header as string, true);
        });
    }

    void MenuItem_Unchecked(object sender, RoutedEventArgs e)
    {
        var menuItem = sender as MenuItem;
        ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
        {
            CallOnPopupMenuItemChecked(menuItem.Header as string, false);
        });
    }
    public event EventHandler<OzMenuItemCheckedEventArgs> OnPopupMenuItemChecked;
    void CallOnPopupMenuItemChecked(string menuItemName, bool isChecked)
    {
        OzEventArgsExtension.Raise<OzMenuItemCheckedEventArgs>(this.OnPopupMenuItemChecked, (object)this, new OzMenuItemCheckedEventArgs(menuItemName, isChecked), (System.Action<System.Exception>)null);
    }

    public void EnablePopupMenuItem(string text, bool isEnabled)
    {
        try
        {
            // The search runs on the program's main thread and stops at the first matching item.
            // The try only covers queueing, so errors inside the loop are not caught here.
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() => {
                foreach (var item in contextMenu.Items)
                {
                    var menuItem = item as MenuItem;

                    if (menuItem == null || menuItem.Name != "menuItem_" + CyneTraStrings.RemoveWhitespace(text))
                        continue;

                    menuItem.IsEnabled = isEnabled;
                    break;
                }
            });
        }
        catch 
        {
            //Context menu change should not thrown errors.
        }
    }

    public void ChangePopupMenuItemChecked(string text, bool isChecked)
    {
        try
        {
            // Queued on this window's Dispatcher. Setting IsChecked to a different value raises
            // Checked or Unchecked, so a change made in code also fires OnPopupMenuItemChecked.
            InvokeGUi(()=> {
                foreach (var item in contextMenu.Items)
                {
                    var menuItem = item as MenuItem;

                    if (menuItem == null || menuItem.Name != "menuItem_" + CyneTraStrings.RemoveWhitespace(text))
                        continue;

                    menuItem.IsChecked = isChecked;
                    break;
                }
            });
        }
        catch 
        {
            //Context menu change should not thrown errors.
        }
    }
    #endregion
    void InvokeGUi(System.Action action)
    {
        // BeginInvoke queues the action and returns without waiting for it.
        this.Dispatcher.BeginInvoke(action);
    }
    public void ShowBalloonHint(string title, string text, int durationInMillisec)
    {
        InvokeGUi(() =>
        {
            // Shows the balloon with an info icon.
            OzTrayIcon.ShowBalloonTip(title, text, BalloonIcon.Info);
        });
    }
    #region OzTrayIcon Events
    void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
    {
        // Runs each time the menu opens. Example: a menu 200 high and a title measured 120×15 give
        // h1 = 185 and offset = (185 − 120) / 2 = 32.
        var h1 = (int)contextMenu.ActualHeight;

        var textSize = MeasureStringWidth(ProductFullName);
        var productTitleWidth = (int)Math.Round(textSize.Width);
        var productTitleHeight = (int)Math.Round(textSize.Height);

        // The title's own height is taken off before centring, because the band is rotated and its
        // text runs along the menu's height.
        h1 -= productTitleHeight;

        // Half of the leftover length becomes the text's left margin, which centres the rotated
        // title along the band.
        var offset = (h1 - productTitleWidth) / 2;
        // The menu items go in the right-hand StackPanel. The left band holds the bound title,
        // rotated −90° and shifted down by {h}.
        var customTemplate = @"<ControlTemplate  xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                <DockPanel Background=""WhiteSmoke"" Margin=""0,0,0,0"">
                    <Border BorderThickness=""0"" Name=""Border"" DockPanel.Dock=""Right"">
                        <StackPanel ClipToBounds=""True"" Orientation=""Vertical"" IsItemsHost=""True"" Name=""StackPanel""/>
                    </Border>
                    <DockPanel Background=""#185E8F"" Margin=""0,0,0,0"">
                        <TextBlock Foreground=""White"" Margin=""{p},0,0,0"" FontSize=""8.25pt"" FontWeight=""Bold""
                         Text=""{Binding ProductFullName, UpdateSourceTrigger=PropertyChanged}""/>
                        <DockPanel.LayoutTransform>
                            <TransformGroup>
                                <RotateTransform Angle=""-90""/>
                                <TranslateTransform X=""0"" Y=""{h}""/>
                            </TransformGroup>
                        </DockPanel.LayoutTransform>
                    </DockPanel>
                </DockPanel>
            </ControlTemplate>";

        // The placeholders are replaced as plain text before parsing. Both values are integers.
        customTemplate = customTemplate.Replace("{h}", h1.ToString()).Replace("{p}", offset.ToString());
        // The template is rebuilt on every opening, so the band follows the menu's current height
        // and item count.
        OzTrayIcon.ContextMenu.Template = XamlReader.Parse(customTemplate) as ControlTemplate;
    }

    System.Windows.Size MeasureStringWidth(string candidate)
    {
        // Bold Segoe UI at size 8.25 in the current UI culture. Only the width and height are
        // used.
        FormattedText formattedText = new FormattedText(
            candidate,
            System.Globalization.CultureInfo.CurrentUICulture,
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"),
                                              FontStyles.Normal,
                                              FontWeights.Bold,
                                              FontStretches.Normal),
            8.25,
            System.Windows.Media.Brushes.White
        );
        return new System.Windows.Size(formattedText.Width, formattedText.Height);
    }
    #endregion
    #region WIN32 Messages MultiApp support
    //Catches the message a second instance of the application sends to this one and forwards it as an event on the main thread.
    protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Other messages are ignored. handled is left unchanged, and zero is returned for every
        // message.
        if (msg == OzWin32WindowIPC.WM_OZEKI_SECOND_INSTANCE_ATTEMPT)
        {
            // A SHOW_WINDOW wParam is passed on as is. Any other wParam is reported as
            // SECOND_INSTANCE.
            if (wParam == (IntPtr)OzWmSecondInstanceWParam.SHOW_WINDOW)
            {
                ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
                {
                    CallOnSecondInstanceAttemptOccured(OzWmSecondInstanceWParam.SHOW_WINDOW);
                });
            }
            else
            {
                ProgramInit.Instance.InvokeAsyncActionOnMainThread(() => {
                    CallOnSecondInstanceAttemptOccured(OzWmSecondInstanceWParam.SECOND_INSTANCE);
                });
            }
        }
        return (IntPtr.Zero);
    }

    /// <summary>
    /// Occurs when a second instance attempts to work together with the first.
    /// </summary>
    public event EventHandler<OzEventArgs<OzWmSecondInstanceWParam>> OnSecondInstanceAttemptOccured;
    void CallOnSecondInstanceAttemptOccured(OzWmSecondInstanceWParam mode)
    {
        OzEventArgsExtension.Raise<OzEventArgs<OzWmSecondInstanceWParam>>(this.OnSecondInstanceAttemptOccured, (object)this, new OzEventArgs<OzWmSecondInstanceWParam>(mode), (System.Action<System.Exception>)null);
    }
    #endregion
    #region OzTrayIcon Events
    private void TaskBar_LeftMouseButton_Up(object sender, System.Windows.RoutedEventArgs e)
    {
        // Raised directly on the calling thread, not queued to the main thread like the menu
        // events.
        CallOnLeftClick();
    }

    /// <summary>
    /// Occurs when a left-click on the taskbar icon is performed. 
    /// </summary>
    public event EventHandler OnLeftClick;
    #endregion
    void CallOnLeftClick()
    {
        OzEventArgsExtension.Raise(this.OnLeftClick, (object)this, (System.Action<System.Exception>)null);
    }
}

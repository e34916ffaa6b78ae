using Ozeki.Common;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Ozeki.Media
{
    /// <summary>
    /// Control to display the received video frame of the session. 
    /// To receive the video frame set the <see cref="VideoViewerWF.SetImageProvider">SetImageProvider()</see> method.
    /// </summary>
    [DoNotObfuscate]
    public class VideoViewerWF:Control, IVideoControl<Image>
    {
        IImageProvider<Image> _imageProvider;
        object _lockObj;
        FlipMode _flipMode;
        int _rotateAngle;
        RotateFlipType _rotateFlipType;
        Form _popUpWindow;

        ToolStripMenuItem _fullMenuItem;
        ToolStripMenuItem _aspectMenuItem;
        ToolStripMenuItem _fullscreenAspectMenuItem;
        ToolStripMenuItem _snapShotMenuItem;

        ToolStripMenuItem _flipMenuItem;
        ToolStripMenuItem _fulscreenFlipMenuItem;
        ToolStripMenuItem _rotateMenuItem;

        ToolStripMenuItem _exitMenuItem;
        ToolStripMenuItem _snapShotMenuitem;
        ToolStripMenuItem _fullscreenHorizontalFlip;
        ToolStripMenuItem _fullscreenVerticalFlip;
        ToolStripMenuItem _fullscreenRotate0Menu;
        ToolStripMenuItem _fullscreenRotate90Menu;
        ToolStripMenuItem _fullscreenRotate180Menu;
        ToolStripMenuItem _fullscreenRotate270Menu;
        ToolStripMenuItem _verticalFlip;
        ToolStripMenuItem _horizontalFlip;
        ToolStripMenuItem _rotate0Menu;
        ToolStripMenuItem _rotate90Menu;
        ToolStripMenuItem _rotate180Menu;
        ToolStripMenuItem _rotate270Menu;

        PictureBox _fullScreenBox;
        internal PictureBox DefaultBox { get; private set; }
        bool _flippedX = false;
        bool _flippedY = false;
        bool _fullScreenEnabled;
        FrameStretch _frameStretch;
        bool _contextMenuEnabled;
        ContextMenuStrip _mainMenu;
        ContextMenuStrip _fullScreenMenu;

        /// <summary>
        /// Occurs when the viewer enters to full screen mode
        /// </summary>
        public event EventHandler<EventArgs> FullScreenEnterEvent;

        /// <summary>
        /// Occurs when the viewer leaves the full screen mode
        /// </summary>
        public event EventHandler<EventArgs> FullScreenLeaveEvent;

        /// <summary>
        /// Sets the frame stretch. The frame can fill the window, or the frame aspect ratio can be preserved.
        /// </summary>
        /// <example>
        /// <code>
        /// var videoViewer = new VideoViewerWF();
        /// videoViewer.FrameStretch = FrameStretch.Fill;
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// inputCamera.Connect(videoViewer);
        /// inputCamera.Start();
        /// </code>
        /// </example>
        public FrameStretch FrameStretch
        {
            get
            {
                return _frameStretch;
            }
            set
            {
                // The value is stored even when it is not one of the handled members. In that case
                // the boxes and the menu headers are left unchanged.
                _frameStretch = value;

                switch (value)
                {
                    case FrameStretch.Fill:
                        DefaultBox.SizeMode = PictureBoxSizeMode.StretchImage;
                        _fullScreenBox.SizeMode = PictureBoxSizeMode.StretchImage;
                        // The menu header always names the opposite action to the current mode.
                        // _aspectMenuItem_Click compares this exact text to decide which mode to
                        // switch to, so the strings here and there must match character for
                        // character.
                        ChangeStretchMenuItemHeader("Keep the origional aspect ratio");
                        break;
                    case FrameStretch.Uniform:
                        DefaultBox.SizeMode = PictureBoxSizeMode.Zoom;
                        _fullScreenBox.SizeMode = PictureBoxSizeMode.Zoom;
                        ChangeStretchMenuItemHeader("Fill the whole window");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Enables or disables the fullscreen mode. True means that it is enabled, false means that it is disabled. Default is set to true.
        /// </summary>
        /// <example>
        /// <code>
        /// var videoViewer = new VideoViewerWF();
        /// videoViewer.FullScreenEnabled = true;       
        /// videoViewer.Dock = DockStyle.Fill;
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// inputCamera.Connect(videoViewer);
        /// inputCamera.Start();
        /// </code>
        /// </example>
        public bool FullScreenEnabled
        {
            get
            {
                return _fullScreenEnabled;
            }
            set
            {
                _fullScreenEnabled = value;
                // Disabling only greys out the menu item. EnterFullScreen makes its own check as
                // well.
                _fullMenuItem.Enabled = value;
            }
        }

		/// <summary>
		/// Returns if the viewer is running or not.
		/// </summary>
		public bool IsRunning
		{
			get;
			private set;
		}

        /// <summary>
        /// FlipMode enumeration sets the flip mode of the incoming frame.
		/// </summary>
		/// <example>
        /// This examples show how to set flip mode.
        /// <code>
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// var VideoViewerWF = new VideoViewerWF();
        /// inputCamera.Connect(VideoViewerWF);
        /// inputCamera.Start();
        /// 
        /// VideoViewerWF.FlipMode = FlipMode.Horizontal;
        /// VideoViewerWF.FlipMode = FlipMode.HorizontalVertical;
        /// </code>
        /// </example>
        public FlipMode FlipMode
		{
			get
			{
				return _flipMode;
			}
			set
			{
				_flipMode = value;
                UpdateRotateFlip();
			}
		}

		/// <summary>
		/// The RotateAngle property sets the angle of rotation of the incoming frame before it is displayed.
		/// </summary>
		/// <example>
		/// This examples show how to set rotate the frame.
		/// <code>
		/// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
		/// var VideoViewerWF = new VideoViewerWF();
		/// inputCamera.Connect(VideoViewerWF);
		/// inputCamera.Start();
		/// 
		/// VideoViewerWF.RotateAngle = 90;
		/// </code>
		/// </example>
		public int RotateAngle
		{
			get
			{
				return _rotateAngle;
			}
            set
            {
                // Only the four right angles map to a RotateFlipType. For any other value the
                // setter throws MediaException 20016 and the current angle stays as it was.
                switch (value)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                        _rotateAngle = value;
                        UpdateRotateFlip();
                        break;
                    default:
                        throw new MediaException(20016, "Invalid value. RotateAngle value must be 0, 90, 180 or 270.", null);
                }
            }
		}
        /// <summary>
        /// Enables or disables the context menu. By default the context menu is enabled.
        /// <example>
        /// This examples show how to enable the context menu.
        /// <code>
        /// var videoViewer = new VideoViewerWF();
        /// videoViewer.ContextMenuEnabled = true;      
        /// videoViewer.Dock = DockStyle.Fill;
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// inputCamera.Connect(videoViewer);
        /// inputCamera.Start();
        /// </code>
        /// </example>
        /// </summary>
        public bool ContextMenuEnabled
        {
            get
            {
                return _contextMenuEnabled;
            }
            set
            {
                _contextMenuEnabled = value;
                if (!_contextMenuEnabled)
                {
                    // Both strips are detached together, so right-click does nothing in either
                    // window.
                    this.ContextMenuStrip = null;
                    _popUpWindow.ContextMenuStrip = null;
                }
                else
                {
                    this.ContextMenuStrip = _mainMenu;
                    _popUpWindow.ContextMenuStrip = _fullScreenMenu;
                }
            }   
        }

        public VideoViewerWF()
        {
            _lockObj = new object();
            this.IsRunning = false;
            // This sets the fields without calling the setters. _rotateFlipType keeps its default
            // of RotateNoneFlipNone, so frames are passed through unchanged.
            ResetTransforms();
            InitializeComponent();
            // This must run after InitializeComponent and before any property setter is used.
            // FrameStretch, ContextMenuEnabled and the update path all use _popUpWindow,
            // DefaultBox and _fullScreenBox, which are created here.
            InitializeFullscreenWindow();
        }

        /// <summary>
        /// Initializes the context menu.
        /// </summary>
        private void InitializeComponent()
        {
            _contextMenuEnabled = true;
            _mainMenu = new ContextMenuStrip();

            _fullMenuItem = new ToolStripMenuItem();
            _aspectMenuItem = new ToolStripMenuItem();
            _snapShotMenuItem = new ToolStripMenuItem();
            
            _flipMenuItem = new ToolStripMenuItem();
            _rotateMenuItem = new ToolStripMenuItem();
            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();

            _mainMenu.Items.Add(_fullMenuItem);
            _mainMenu.Items.Add(_aspectMenuItem);
            _mainMenu.Items.Add(_snapShotMenuItem);
            _mainMenu.Items.Add(_flipMenuItem);
            _mainMenu.Items.Add(_rotateMenuItem);

            System.IO.Stream imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.Full_screen.ico"));
            if (imageStream != null)
            {
                _fullMenuItem.Image = Image.FromStream(imageStream);
            }
            _fullMenuItem.Text = "Fullscreen";
            _fullMenuItem.Click += fullMenuItem_Click;

            _aspectMenuItem.Name = "stretch";
            _aspectMenuItem.Text = "Fill the whole window";
            _aspectMenuItem.Click += _aspectMenuItem_Click;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.whole_screen_black.jpg"));
            if (imageStream != null)
            {
                _aspectMenuItem.Image = Image.FromStream(imageStream);
            }

            _snapShotMenuItem.Text = "Take snapshot";
            _snapShotMenuItem.Click += _snapShotMenuItem_Click;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.Camera.ico"));
            if (imageStream != null)
            {
                _snapShotMenuItem.Image = Image.FromStream(imageStream);
            }

            _flipMenuItem.Text = "Flip";
            ((ToolStripDropDownMenu)_flipMenuItem.DropDown).ShowImageMargin = false;

            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.flip_black.jpg"));
            if (imageStream != null)
            {
                _flipMenuItem.Image = Image.FromStream(imageStream);
            }
            _horizontalFlip = new ToolStripMenuItem()
            {
                Text = "Horizontal"
            };
            _horizontalFlip.Click += HorizontalFlip;
            _verticalFlip = new ToolStripMenuItem()
            {
                Text = "Vertical"
            };
            _verticalFlip.Click += VerticalFlip;
            _flipMenuItem.DropDownItems.Add(_horizontalFlip);
            _flipMenuItem.DropDownItems.Add(_verticalFlip);

            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.rotate_basic.ico"));
            if (imageStream != null)
            {
                _rotateMenuItem.Image = Image.FromStream(imageStream);
            }
            _rotateMenuItem.Text = "Rotate";
            ((ToolStripDropDownMenu)_rotateMenuItem.DropDown).ShowImageMargin = false;

            _rotate0Menu = new ToolStripMenuItem()
            {
                Text = "0° (default)",
            };
            _rotate0Menu.Name = "0";
            _rotate0Menu.Click += rotateMenu_Click;
            _rotateMenuItem.DropDownItems.Add(_rotate0Menu);
            _rotate90Menu = new ToolStripMenuItem()
            {
                Text = "90°",
            };
            _rotate90Menu.Name = "90";
            _rotate90Menu.Click += rotateMenu_Click;
            _rotateMenuItem.DropDownItems.Add(_rotate90Menu);
            _rotate180Menu = new ToolStripMenuItem()
            {
                Text = "180°",
            };
            _rotate180Menu.Name = "180";
            _rotate180Menu.Click += rotateMenu_Click;
            _rotateMenuItem.DropDownItems.Add(_rotate180Menu);
            _rotate270Menu = new ToolStripMenuItem()
            {
                Text = "270°",
            };
            _rotate270Menu.Name = "270";
            _rotate270Menu.Click += rotateMenu_Click;
            _rotateMenuItem.DropDownItems.Add(_rotate270Menu);

            BackColor = Color.Black;
            
            ResizeRedraw = false;
            DoubleBuffered = true;

            this.ContextMenuStrip = _mainMenu;
            ResumeLayout(false);
        }

        /// <summary>
        /// Initializes the popup window.
        /// </summary>
        private void InitializeFullscreenWindow()
        {
            // Assigned to the field so the setter, which touches menu items, is not run during
            // construction.
            _fullScreenEnabled = true;
            // Assigned to the field, not through the setter, because the setter uses the picture
            // boxes, and those are created further down in this method.
            _frameStretch = FrameStretch.Uniform;

            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            _fullScreenMenu = new ContextMenuStrip();
            _exitMenuItem = new ToolStripMenuItem();
            _exitMenuItem.Text = "Exit fullscreen";
            _exitMenuItem.Click += exitMenuItem_Click;
            System.IO.Stream imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.Exit_full_screen.ico"));
            if (imageStream != null)
            {
                _exitMenuItem.Image = Image.FromStream(imageStream);
            }

            _fullscreenAspectMenuItem = new ToolStripMenuItem();
            _fullscreenAspectMenuItem.Text = "Fill the whole window";
            _fullscreenAspectMenuItem.Name = "stretch";
            _fullscreenAspectMenuItem.Click += _aspectMenuItem_Click;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.whole_screen_black.jpg"));
            if (imageStream != null)
            {
                _fullscreenAspectMenuItem.Image = Image.FromStream(imageStream);
            }

            _snapShotMenuitem = new ToolStripMenuItem();
            _snapShotMenuitem.Text = "Take snapshot";
            _snapShotMenuitem.Click += _snapShotMenuItem_Click;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.Camera.ico"));
            if (imageStream != null)
            {
                _snapShotMenuitem.Image = Image.FromStream(imageStream);
            }

            _fullscreenHorizontalFlip = new ToolStripMenuItem()
            {
                Text = "Horizontal"
            };
            _fullscreenHorizontalFlip.Click += HorizontalFlip;
            _fullscreenVerticalFlip = new ToolStripMenuItem()
            {
                Text = "Vertical"
            };
            _fullscreenVerticalFlip.Click += VerticalFlip;
            
            _fulscreenFlipMenuItem = new ToolStripMenuItem();
            _fulscreenFlipMenuItem.Text = "Flip";
            ((ToolStripDropDownMenu)_fulscreenFlipMenuItem.DropDown).ShowImageMargin = false;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.flip_black.jpg"));
            if (imageStream != null)
            {
                _fulscreenFlipMenuItem.Image = Image.FromStream(imageStream);
            }
            _fulscreenFlipMenuItem.DropDownItems.Add(_fullscreenHorizontalFlip);
            _fulscreenFlipMenuItem.DropDownItems.Add(_fullscreenVerticalFlip);

            _fullScreenMenu.Items.Add(_exitMenuItem);
            _fullScreenMenu.Items.Add(_fullscreenAspectMenuItem);
            _fullScreenMenu.Items.Add(_snapShotMenuitem);
            _fullScreenMenu.Items.Add(_fulscreenFlipMenuItem);

            var rotateMenuItem = new ToolStripMenuItem
            {
                Text = "Rotate",
            };
            ((ToolStripDropDownMenu)rotateMenuItem.DropDown).ShowImageMargin = false;
            imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.rotate_basic.ico"));
            if (imageStream != null)
            {
                rotateMenuItem.Image = Image.FromStream(imageStream);
            }

            _fullscreenRotate0Menu = new ToolStripMenuItem()
            {
                Text = "0° (default)",
            };
            _fullscreenRotate0Menu.Name = "0";
            _fullscreenRotate0Menu.Click += rotateMenu_Click;
            rotateMenuItem.DropDownItems.Add(_fullscreenRotate0Menu);
            _fullscreenRotate90Menu = new ToolStripMenuItem()
            {
                Text = "90°",
            };
            _fullscreenRotate90Menu.Name = "90";
            _fullscreenRotate90Menu.Click += rotateMenu_Click;
            rotateMenuItem.DropDownItems.Add(_fullscreenRotate90Menu);
            _fullscreenRotate180Menu = new ToolStripMenuItem()
            {
                Text = "180°",
            };
            _fullscreenRotate180Menu.Name = "180";
            _fullscreenRotate180Menu.Click += rotateMenu_Click;
            rotateMenuItem.DropDownItems.Add(_fullscreenRotate180Menu);
            _fullscreenRotate270Menu = new ToolStripMenuItem()
            {
                Text = "270°",
            };
            _fullscreenRotate270Menu.Name = "270";
            _fullscreenRotate270Menu.Click += rotateMenu_Click;
            rotateMenuItem.DropDownItems.Add(_fullscreenRotate270Menu);

            _fullScreenMenu.Items.Add(rotateMenuItem);

            // A borderless, maximized form is what gives the fullscreen view. It gets its own
            // menu, which includes the exit item.
            _popUpWindow = new Form() {
                StartPosition = FormStartPosition.Manual, 
                WindowState = FormWindowState.Maximized,
                FormBorderStyle = FormBorderStyle.None,
                BackColor = Color.Black,
                ContextMenuStrip = _fullScreenMenu
            };
            // Escape closes fullscreen through this handler. It only works while the popup has
            // keyboard focus.
            _popUpWindow.KeyDown += popUpWindow_KeyDown;
            // This box is not docked, so UpdateFrame sizes it to the popup on each frame.
            _fullScreenBox = new PictureBox() { SizeMode = PictureBoxSizeMode.Zoom };

            // Double-clicking the fullscreen picture leaves fullscreen, mirroring the double-click
            // on the default box that enters it.
            _fullScreenBox.MouseDoubleClick += popUpWindow_MouseDoubleClick;
            _popUpWindow.Controls.Add(_fullScreenBox);


            DefaultBox = new PictureBox() { SizeMode = PictureBoxSizeMode.StretchImage };
            // The box covers the whole control, so mouse input would otherwise never reach the
            // control itself. Each of the following handlers re-raises the box's event as the
            // control's own event, so subscribers to the control still receive it.
            DefaultBox.MouseDoubleClick += pictrureBox_MouseDoubleClick;
            DefaultBox.MouseDoubleClick += (sender, e) => OnMouseDoubleClick(e);
            DefaultBox.DoubleClick += (sender, e) => OnDoubleClick(e);
            DefaultBox.Click += (sender, e) => OnClick(e);
            DefaultBox.MouseClick += (sender, e) => OnMouseClick(e);

            DefaultBox.MouseDown += (sender, e) => OnMouseDown(e);
            DefaultBox.MouseUp += (sender, e) => OnMouseUp(e);
            DefaultBox.MouseHover += (sender, e) => OnMouseHover(e);
            DefaultBox.MouseEnter += (sender, e) => OnMouseEnter(e);
            DefaultBox.MouseLeave += (sender, e) => OnMouseLeave(e);
            DefaultBox.MouseMove += (sender, e) => OnMouseMove(e);
            DefaultBox.MouseWheel += (sender, e) => OnMouseWheel(e);
            Controls.Add(DefaultBox);
        }

        /// <summary>
        /// Sets the VideHelper that forwards the received image to the viewer.<br/>
        /// Any class can be the image provider as long as it implements the <see cref="IImageProvider">IImageProvider</see> interface.
        /// </summary>
        /// <param name="imageProvider">The object that has to implement the IImageProvider interface.</param>
        /// <example>
        /// This examples show how to set an image provider.
        /// <code>
        /// var videoViewer = new VideoViewerWF();
        /// videoViewer.SetImageProvider(videoHelper);          
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// inputCamera.Connect(videoViewer);
        /// inputCamera.Start();
        /// </code>
        /// </example>
        public void SetImageProvider(IImageProvider<Image> imageProvider)
        {
            // _lockObj is set to null in Dispose, so after disposal this call does nothing.
            if(_lockObj != null)
            {
                lock (_lockObj)
                {
                    // The old provider is detached before the new one is attached, so frames are
                    // never delivered twice. Passing null just detaches the current provider.
                    if (_imageProvider != null)
                    {
                        _imageProvider.ImageReady -= ImageProvider_ImageReceived;
                        _imageProvider.ProviderDisconnected -= _imageProvider_ProviderDisconnected;
                    }

                    _imageProvider = imageProvider;

                    // After this point, frames arrive through ImageProvider_ImageReceived on the
                    // provider's thread.
                    if (_imageProvider != null)
                    {
                        _imageProvider.ImageReady += ImageProvider_ImageReceived;
                        _imageProvider.ProviderDisconnected += _imageProvider_ProviderDisconnected;
                    }
                }
            }
        }

		/// <summary>
		/// ResetTransforms method resets the flip mode and the rotate angle back to the default values. (Flip mode: none, Rotate angle: 0)
		/// </summary>
		/// <example>
		/// This examples show how to use the ResetTransforms() method.
        /// <code>
        /// var inputCamera = new VideoInputDevice(CameraIndex, Size(352, 288), FrameRate(30));
        /// var videoViewer = new VideoViewerWF();
        /// inputCamera.Connect(videoViewer);
        /// inputCamera.Start();
        /// videoViewer.FlipMode = FlipMode.Horizontal;
		/// videoViewer.ResetTransforms();
		/// </code>
		/// </example>
		public void ResetTransforms()
        {
            _flipMode = FlipMode.None;
            _rotateAngle = 0;
            _flippedX = false;
            _flippedY = false;
            UpdateRotateFlip();
        }

        /// <summary>
        /// Starts the rendering. Upon rendering start, the VideoViewer starts to listen on the image streaming of its image provider and to display 
        /// the received frames. The viewer is only visible after calling this method.
        /// <example>
        /// <code>
        /// VideoViewerWF.Start();
        /// </code>      
        /// </example>
        /// </summary>
        public void Start()
        {
            this.IsRunning = true;
        }

        /// <summary>
        /// Stops the rendering, frame display. Until Start method is not called again, the received frames are discarded, and it does
        /// not get displayed.
        /// <example>
        /// <code>
        /// VideoViewerWF.Stop();
        /// </code>     
        /// </example>
        /// </summary>
        public void Stop()
        {
            this.IsRunning = false;
        }

        /// <summary>
        /// Loads the VideoViewer into the fullscreen mode. The frame will fill the whole desktop.
        /// </summary>
        /// <example>
        /// <code>
        /// VideoViewerWF.EnterFullScreen();
        /// </code>
        /// </example>
        public void EnterFullScreen()
        {
            // This returns early only when fullscreen is disabled and the popup is hidden. If the
            // popup is already visible, Show is called again and FullScreenEnterEvent fires a
            // second time.
            if (FullScreenEnabled == false && _popUpWindow.Visible == false)
            {
                return;
            }
            // While the popup is visible, UpdateFrame sends frames to the fullscreen box instead
            // of the default box.
            _popUpWindow.Show();

            
            OnFullScreenEnter();
        }

        /// <summary>
        /// Leaves the fullscreen mode and returns back the videoviewer to it's original position.
        /// </summary>
        /// <example>
        /// <code>
        /// VideoViewerWF.LeaveFullScreen();
        /// </code>
        /// </example>
        public void LeaveFullScreen()
        {
            // This hides the popup rather than closing it, so the same form and menu are reused
            // the next time fullscreen is entered.
            _popUpWindow.Hide();
            OnFullScreenLeave();
        }

        /// <summary>
        /// Clears the displayed image in the viewer.
        /// <example>
        /// <code>
        /// VideoViewerWF.ClearScreen();
        /// </code>
        /// </example>
        /// </summary>
        public void ClearScreen()
        {
            // Both boxes are cleared, because either one may be the box that is showing frames.
            DefaultBox.Image = null;
            DefaultBox.BackColor = Color.Black;
            _fullScreenBox.Image = null;
            _fullScreenBox.BackColor = Color.Black;
        }

        /// <summary>
        /// Helps to access the UI thread and modify the UI elements from anywhere.
        /// <example>
        /// <code>
        /// InvokeThread(new Action(() => lblID.Text = calledId));
        /// </code>
        /// </example>
        /// </summary>
        void InvokeThread(Action action)
        {
            // Before the window handle exists, BeginInvoke cannot be used, so the action is
            // dropped silently. Frames that arrive before the control is shown are therefore never
            // displayed.
            if (IsHandleCreated)
            {
                BeginInvoke(action);
            }
        }

        /// <summary>
        /// Modifies the displayed image in the viewer.
        /// </summary>
        /// <param name="image">The image to update the displayed frame with.</param>
        void UpdateCurrentFrame(Image image)
        {
            // While stopped, frames are dropped before any rotation or flip work is done.
            if (!IsRunning)
            {
                return;
            }

            lock (_lockObj)
            {
                if (_rotateFlipType != RotateFlipType.RotateNoneFlipNone)
                {
                    // RotateFlip changes the frame in place, so the image handed over by the
                    // provider is the one that gets rotated. It runs under the same lock as
                    // UpdateRotateFlip, so each frame sees a complete rotation and flip pair. At
                    // 90 or 270 degrees the width and height swap: a 352x288 frame becomes
                    // 288x352.
                    image.RotateFlip(_rotateFlipType);
                }

                // The frame arrives on the provider's thread, but the picture boxes may only be
                // touched on the UI thread, so the update is queued with BeginInvoke. Exceptions
                // thrown while showing a frame are swallowed so that a bad frame cannot end the UI
                // message loop.
                InvokeThread(new Action(
                    () =>
                    {
                        try
                        {
                            UpdateFrame(image);
                        }
                        catch (Exception)
                        {
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// Helps to update the displayed image in the viewer.
        /// </summary>
        /// <param name="image">The image to update the displayed frame with.</param>
        void UpdateFrame(Image image)
        {
            // Only one box gets the new frame, and the other keeps whatever it last showed. Each
            // box is resized to its host's client area on every frame, because neither box is
            // docked.
            if (_popUpWindow.Visible)
            {
                _fullScreenBox.Size = new System.Drawing.Size(_popUpWindow.ClientRectangle.Width, _popUpWindow.ClientRectangle.Height);
                _fullScreenBox.Image = image;
            }
            else
            {
                DefaultBox.Size = new System.Drawing.Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
                DefaultBox.Image = image;
            }
        }

        /// <summary>
        /// Changes the header of the FrameStretch menu item on the context menu.
        /// </summary>
        /// <param name="header">The new header of the context menu item.</param>
        void ChangeStretchMenuItemHeader(string header)
        {
            // This reads the currently attached strips. When the context menu is disabled both are
            // null, and ChangeStretchMenuItem returns without renaming anything.
            ChangeStretchMenuItem(_popUpWindow.ContextMenuStrip, header);
            ChangeStretchMenuItem(this.ContextMenuStrip, header);
        }

        /// <summary>
        /// Changes the header of the FrameStretch menu item on the context menu.
        /// </summary>
        /// <param name="menu">The contextmenu where the menu item resides.</param>
        /// <param name="header">The new header of the context menu item.</param>
        static void ChangeStretchMenuItem(ContextMenuStrip menu, string header)
        {
            if (menu == null)
            {
                return;
            }
            foreach (var item in menu.Items)
            {
                if (item is ToolStripMenuItem)
                {
                    ToolStripMenuItem c = item as ToolStripMenuItem;
                    // The Name "stretch" is what marks the aspect item in both menus. The Text
                    // cannot be used for this because it changes.
                    if (c.Name == "stretch")
                    {
                        c.Text = header;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the rotation and flip type by the values of the Fliptype and RotateAngle.
        /// </summary>
        void UpdateRotateFlip()
        {
            // The rotation angle and the flip mode are combined into one RotateFlipType, so each
            // frame needs only a single RotateFlip call. For example, 90 degrees with a Horizontal
            // flip gives Rotate90FlipX. It holds the same lock that UpdateCurrentFrame uses when
            // it applies the value.
            lock (_lockObj)
            {
                switch (_rotateAngle)
                {
                    case 0:
                        switch (_flipMode)
                        {
                            case FlipMode.None:
                                _rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                                break;
                            case FlipMode.Horizontal:
                                _rotateFlipType = RotateFlipType.RotateNoneFlipX;
                                break;
                            case FlipMode.Vertical:
                                _rotateFlipType = RotateFlipType.RotateNoneFlipY;
                                break;
                            case FlipMode.HorizontalVertical:
                                _rotateFlipType = RotateFlipType.RotateNoneFlipXY;
                                break;
                        }
                        break;
                    case 90:
                        switch (_flipMode)
                        {
                            case FlipMode.None:
                                _rotateFlipType = RotateFlipType.Rotate90FlipNone;
                                break;
                            case FlipMode.Horizontal:
                                _rotateFlipType = RotateFlipType.Rotate90FlipX;
                                break;
                            case FlipMode.Vertical:
                                _rotateFlipType = RotateFlipType.Rotate90FlipY;
                                break;
                            case FlipMode.HorizontalVertical:
                                _rotateFlipType = RotateFlipType.Rotate90FlipXY;
                                break;
                        }
                        break;
                    case 180:
                        switch (_flipMode)
                        {
                            case FlipMode.None:
                                _rotateFlipType = RotateFlipType.Rotate180FlipNone;
                                break;
                            case FlipMode.Horizontal:
                                _rotateFlipType = RotateFlipType.Rotate180FlipX;
                                break;
                            case FlipMode.Vertical:
                                _rotateFlipType = RotateFlipType.Rotate180FlipY;
                                break;
                            case FlipMode.HorizontalVertical:
                                _rotateFlipType = RotateFlipType.Rotate180FlipXY;
                                break;
                        }
                        break;
                    case 270:
                        switch (_flipMode)
                        {
                            case FlipMode.None:
                                _rotateFlipType = RotateFlipType.Rotate270FlipNone;
                                break;
                            case FlipMode.Horizontal:
                                _rotateFlipType = RotateFlipType.Rotate270FlipX;
                                break;
                            case FlipMode.Vertical:
                                _rotateFlipType = RotateFlipType.Rotate270FlipY;
                                break;
                            case FlipMode.HorizontalVertical:
                                _rotateFlipType = RotateFlipType.Rotate270FlipXY;
                                break;
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Triggers the flip mode depending on flipping bools.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void VerticalFlip(object sender, EventArgs e)
        {
            // The horizontal and vertical toggles are shared by the main menu and the fullscreen
            // menu. Flipping in either window therefore affects the other.
            _flippedY = !_flippedY;
            Flip();
        }

        /// <summary>
        /// Triggers the flip mode depending on flipping bools.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void HorizontalFlip(object sender, EventArgs e)
        {
            _flippedX = !_flippedX;
            Flip();
        }

        /// <summary>
        /// Flips the image depending on the flipping bools.
        /// </summary>
        void Flip()
        {
            // This maps the two toggles onto a single FlipMode. For example, horizontal on and
            // vertical on gives HorizontalVertical. The FlipMode setter then recomputes
            // _rotateFlipType.
            if (_flippedX && _flippedY)
            {
                FlipMode = FlipMode.HorizontalVertical;
            }
            else if (_flippedX)
            {
                FlipMode = FlipMode.Horizontal;
            }
            else if (_flippedY)
            {
                FlipMode = FlipMode.Vertical;
            }
            else
            {
                FlipMode = FlipMode.None;
            }
        }

        /// <summary>
        /// Triggers the FullScreenEnterEvent.
        /// </summary>
        void OnFullScreenEnter()
        {
            // The delegate is copied to a local so a handler removed on another thread between the
            // check and the call cannot cause a null call.
            var ev = FullScreenEnterEvent;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }

        /// <summary>
        /// Triggers the FullScreenLeaveEvent.
        /// </summary>
        void OnFullScreenLeave()
        {
            // The delegate is copied to a local for the same reason as in OnFullScreenEnter.
            var ev = FullScreenLeaveEvent;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event handler to read an image from the media stream.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Contains the generic Image type with the image object in it.</param>
        void ImageProvider_ImageReceived(object sender, GenericEventArgs<Image> e)
        {
            // This runs on the provider's thread, and UpdateCurrentFrame moves the display work to
            // the UI thread.
            UpdateCurrentFrame(e.Item);
        }

        /// <summary>
        /// Event handler for image provider disconnection.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void _imageProvider_ProviderDisconnected(object sender, EventArgs e)
        {
            // This clears both boxes to black, so no stale frame stays on screen after the source
            // goes away.
            ClearScreen();
        }

        /// <summary>
        /// Event handler for exit from fullscreen button click event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void exitMenuItem_Click(object sender, EventArgs e)
        {
            LeaveFullScreen();
        }

        /// <summary>
        /// Event handler for keydown events on the popup window.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void popUpWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                LeaveFullScreen();
            }
        }

        /// <summary>
        /// Event handler for doubleclick events on the popup window.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void popUpWindow_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            LeaveFullScreen();
        }

        /// <summary>
        /// Event handler for click events on the fullscreen menu item.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void fullMenuItem_Click(object sender, EventArgs e)
        {
            EnterFullScreen();
        }

        /// <summary>
        /// Event handler for doubleclick events on the main screen.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void pictrureBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            EnterFullScreen();
        }

        /// <summary>
        /// Saves a screenshot of the video stream to a file chosen by the user.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void _snapShotMenuItem_Click(object sender, System.EventArgs e)
        {
            // The snapshot is taken from the box that is currently showing frames. If that box has
            // no image, the dialog is not opened at all.
            Image img = _popUpWindow.Visible ? _fullScreenBox.Image : DefaultBox.Image;
            if (img == null)
            {
                return;
            }
            SaveFileDialog ss = new SaveFileDialog();
            // The three listed types are offered only as one filter group, and the saved format
            // follows the extension the user types.
            ss.Filter = "Images|*.png;*.bmp;*.jpg";
            ss.FileName = "Snapshot";
            ImageFormat imgformat = ImageFormat.Png;
            if (ss.ShowDialog() == DialogResult.OK)
            {
                // The extension match is exact and case-sensitive. ".jpg" writes JPEG and ".bmp"
                // writes BMP; any other extension, including ".JPG" or ".jpeg", is written as PNG.
                switch (System.IO.Path.GetExtension(ss.FileName))
                {
                    case ".jpg":
                        {
                            imgformat = ImageFormat.Jpeg;
                            break;
                        }
                    case ".bmp":
                        {
                            imgformat = ImageFormat.Bmp;
                            break;
                        }
                }
                img.Save(ss.FileName, imgformat);
            }
        }

        /// <summary>
        /// Modifies the RotateAngle property of the viewer depending on the clicked menu item (looks for its name property).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void rotateMenu_Click(object sender, EventArgs e)
        {
            // Any other sender is ignored, so the angle stays as it is.
            if (sender is ToolStripMenuItem)
            {
                // Each rotate item stores its angle as its Name ("0", "90", "180" or "270"). The
                // RotateAngle setter then validates the parsed value.
                int angle = Int32.Parse((sender as ToolStripMenuItem).Name);
                RotateAngle = angle;
            }
        }

        /// <summary>
        /// Modifies the SizeMode of the picture box depending on user interactions in the menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Parameters of the event.</param>
        void _aspectMenuItem_Click(object sender, EventArgs e)
        {
            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            // Only menu items can drive this handler, and any other sender leaves the mode
            // unchanged.
            if (menuItem == null)
            {
                return;
            }
            // The mode is chosen from the item's current text, which the FrameStretch setter keeps
            // in sync in both menus. For example, in Uniform mode the text reads "Fill the whole
            // window", so a click switches to Fill.
            if (menuItem.Text == "Fill the whole window")
            {
                if (_popUpWindow.Visible)
                {
                    _fullScreenBox.SizeMode = PictureBoxSizeMode.StretchImage;
                }
                else
                {
                    DefaultBox.SizeMode = PictureBoxSizeMode.StretchImage;
                }
                // The setter also sets SizeMode on both boxes, so after this line the two boxes
                // always agree, whichever one was changed above.
                FrameStretch = FrameStretch.Fill;
                System.IO.Stream imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.re_whole_screen_black.jpg"));
                if (imageStream != null)
                {
                    menuItem.Image = Image.FromStream(imageStream);
                }
            }
            else
            {
                if (_popUpWindow.Visible)
                {
                    _fullScreenBox.SizeMode = PictureBoxSizeMode.Zoom;
                }
                else
                {
                    DefaultBox.SizeMode = PictureBoxSizeMode.Zoom;
                }
                FrameStretch = FrameStretch.Uniform;
                System.IO.Stream imageStream = a.GetManifestResourceStream(string.Format("OzekiSDK.Resources.Images.whole_screen_black.jpg"));
                if(imageStream != null)
                {
                    menuItem.Image = Image.FromStream(imageStream);
                }

            }
        }

        /// <summary>
        /// Hides the popup window and detaches its key handler.
        /// </summary>
        void DisposePopUp()
        {
            _popUpWindow.Hide();
            _popUpWindow.KeyDown -= popUpWindow_KeyDown;
        }

        /// <summary>
        /// Disposes the control.
        /// </summary>
        /// <param name="disposing">True if disposing manually, otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            SuspendLayout();
            // Detaching the provider first stops new frames from being queued against controls
            // that are disposed below.
            if (_imageProvider != null)
            {
                _imageProvider.ImageReady -= ImageProvider_ImageReceived;
                _imageProvider.ProviderDisconnected -= _imageProvider_ProviderDisconnected;
            }
            // The popup and box handlers are removed before the controls are disposed further
            // down.
            _fullScreenBox.MouseDoubleClick -= popUpWindow_MouseDoubleClick;
            
            DefaultBox.MouseDoubleClick -= pictrureBox_MouseDoubleClick;     
            DefaultBox.MouseDoubleClick -= (sender, e) => OnMouseDoubleClick(e);
            DefaultBox.DoubleClick -= (sender, e) => OnDoubleClick(e);
            DefaultBox.Click -= (sender, e) => OnClick(e);
            DefaultBox.MouseClick -= (sender, e) => OnMouseClick(e);

            DefaultBox.MouseDown -= (sender, e) => OnMouseDown(e);
            DefaultBox.MouseUp -= (sender, e) => OnMouseUp(e);
            DefaultBox.MouseHover -= (sender, e) => OnMouseHover(e);
            DefaultBox.MouseEnter -= (sender, e) => OnMouseEnter(e);
            DefaultBox.MouseLeave -= (sender, e) => OnMouseLeave(e);
            DefaultBox.MouseMove -= (sender, e) => OnMouseMove(e);
            DefaultBox.MouseWheel -= (sender, e) => OnMouseWheel(e);

            _fullMenuItem.Click -= fullMenuItem_Click;

            _aspectMenuItem.Click -= _aspectMenuItem_Click;
            _fullscreenAspectMenuItem.Click -= _aspectMenuItem_Click;
            _snapShotMenuItem.Click -= _snapShotMenuItem_Click;

            _exitMenuItem.Click -= exitMenuItem_Click;

            _snapShotMenuitem.Click -= _snapShotMenuItem_Click;
            _horizontalFlip.Click -= HorizontalFlip;
            _verticalFlip.Click -= VerticalFlip;
            _rotate0Menu.Click -= rotateMenu_Click;
            _rotate90Menu.Click -= rotateMenu_Click;
            _rotate180Menu.Click -= rotateMenu_Click;
            _rotate270Menu.Click -= rotateMenu_Click;
            _fullscreenHorizontalFlip.Click -= HorizontalFlip;
            _fullscreenVerticalFlip.Click -= VerticalFlip;
            _fullscreenRotate0Menu.Click -= rotateMenu_Click;
            _fullscreenRotate90Menu.Click -= rotateMenu_Click;
            _fullscreenRotate180Menu.Click -= rotateMenu_Click;
            _fullscreenRotate270Menu.Click -= rotateMenu_Click;
            

            // Both menus' items are disposed here, including the items that belong to the
            // fullscreen menu.
            this._fullMenuItem.Dispose();
            this._aspectMenuItem.Dispose();
            this._fullscreenAspectMenuItem.Dispose();
            this._snapShotMenuItem.Dispose();
            this._fullscreenHorizontalFlip.Dispose();
            this._fullscreenVerticalFlip.Dispose();
            this._fullscreenRotate0Menu.Dispose();
            this._fullscreenRotate90Menu.Dispose();
            this._fullscreenRotate180Menu.Dispose();
            this._fullscreenRotate270Menu.Dispose();
            this._exitMenuItem.Dispose();
            this._snapShotMenuitem.Dispose();
            this._horizontalFlip.Dispose();
            this._verticalFlip.Dispose();
            this._rotate0Menu.Dispose();
            this._rotate90Menu.Dispose();
            this._rotate180Menu.Dispose();
            this._rotate270Menu.Dispose();

            if (this.ContextMenuStrip != null)
            {
                this.ContextMenuStrip.Dispose();
            }

            // The popup is hidden and its key handler removed, so Escape no longer reaches this
            // instance.
            DisposePopUp();
            DefaultBox.Dispose();
            _fullScreenBox.Dispose();
            // A null lock object marks the control as disposed, and SetImageProvider checks for
            // it.
            _lockObj = null;
            base.Dispose(true);
        }
    }
}

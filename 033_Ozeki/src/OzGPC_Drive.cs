/*
 * Builds one drive tile for the file manager home page: an icon, the drive name, a usage bar and a
 * "free of total" text, with an Open and Properties context menu. The constructor builds the menu,
 * subscribes to the drive's parent for item updates, then builds the visible panel and hands both
 * to Setups. Open (from the menu or a double-click) and Properties forward the drive to the home
 * page. When the parent reports an update for this same drive, SetInformation recomputes the texts
 * and bar and refreshes only the controls whose text changed. Dispose unhooks every handler and
 * disposes the child controls under a lock.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Drive : OzGPC_ContextMenuList
    {
        /// <summary>
        /// Re-entry guard: while Device_OnItemUpdated is running, any further update event that
        /// arrives is ignored instead of running the refresh again.
        /// </summary>
        private bool _isRefresh = false;

        /// <summary>
        /// Parent directory of the drive, whose OnItemUpdated feeds this tile; kept so Dispose can
        /// unsubscribe from the same object.
        /// </summary>
        private OzFM _device;

        private OzGPC _openDrive;
        private OzGPC _propDrive;
        private OzGPC_Label _driveLabel;
        private OzGPC_Label _sizeLabel;
        private OzGPC_Container _sizeLine;
        private OzGPC_ContextMenu _driveContextMenu;

        public OzFM Drive;
        private Page_FileManager_Home _home;


        /// <summary>
        /// Keeps the head elements the base class supplies and appends the drive navigator
        /// stylesheet and script.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("DriveNavigator.css"));
            elements.Add(new OzHtmlHead_Script("DriveNavigator.js"));
            return elements;
        }

        public OzGPC_Drive(OzFM drive, Page_FileManager_Home home)
        {
            _home = home;

            // Must run before Setups, which receives the _driveContextMenu that this call creates.
            InitContextMenu(drive.Name);

            _device = drive.ParentDir;
            _device.OnItemUpdated += Device_OnItemUpdated;

            OzGPC guiContent = Init(drive);
            Setups(guiContent, _driveContextMenu, false);
        }


        #region Drive

        /// <summary>
        /// Creates a menu named after the drive with Open and Properties entries, each indented
        /// 30px and bound to its server-side handler.
        /// </summary>
        private void InitContextMenu(string name)
        {
            _driveContextMenu = new OzGPC_ContextMenu(name);

            _openDrive = AddMenuItem(new OzGPC_Label("Open", true));
            _openDrive.JS.OnClick += OpenJS;
            _openDrive.CSS.Box.PaddingLeft = "30px";
            _openDrive.CSSUpdate();

            _propDrive = AddMenuItem(new OzGPC_Label("Properties"));
            _propDrive.JS.OnClick += PropJS;
            _propDrive.CSS.Box.PaddingLeft = "30px";
            _propDrive.CSSUpdate();
        }

        /// <summary>
        /// Wraps the menu's own AddMenuItem so that every item gets the same client click script,
        /// CallOnClick(this), with SendDefault set.
        /// </summary>
        private OzGPC_ContextMenuItem AddMenuItem(OzGPC gpc)
        {
            OzGPC_ContextMenuItem res = _driveContextMenu.AddMenuItem(gpc);
            res.JS.Script.OnClick.Function.Custom = "CallOnClick(this);";
            res.JS.Script.OnClick.Function.SendDefault = true;
            return res;
        }

        /// <summary>
        /// The order matters here: Drive is set before SetInformation and SetImage read it, and
        /// _sizeLine and _sizeLabel are created before SetInformation, or SetSizeLabel and
        /// SetDriveSize would return early and leave the text and bar empty.
        /// </summary>
        private OzGPC Init(OzFM drive)
        {
            OzGPC_List panel = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };

            // The double-click script is initialised before OpenJS is attached, so double-clicking
            // the tile behaves like the menu's Open.
            JS.Script.InitScript(OzScriptType.OnDoubleClick);
            JS.OnDoubleClick += OpenJS;
            Drive = drive;
            _driveLabel = new OzGPC_Label();
            OzGPC_Container sizeContainer = SetContainer();
            _sizeLabel = new OzGPC_Label("", "14px", "#636363");
            SetInformation(drive);
            // SetInformation ran with isRefresh false and refreshed nothing, so the bar is
            // refreshed here once.
            _sizeLine.Refresh();

            OzGPC_List right = new OzGPC_List()
            {
                ItemDistance = "3px"
            };

            panel.AddClass("DriveNavigator");
            panel.OnLoad += " selectOneDriveOnload();";
            // The right column stacks the name, the usage bar and the size text from top to
            // bottom.
            right.AddItems(_driveLabel, sizeContainer, _sizeLabel);
            panel.AddItems(SetImage(), right);
            return panel;
        }

        /// <summary>
        /// Items that implement IOzFMDir get the EV3 brick image and all others the disk icon, both
        /// scaled to 60x60 px.
        /// </summary>
        private OzGPC_Image SetImage()
        {
            OzGPC_Image res;
            if (Drive is IOzFMDir)
            {
                res = new OzGPC_Image("EV3_Brick.svg");
            }
            else
            {
                res = new OzGPC_Image("OzHDDIcon.png");
            }
            res.CSS.Box.Width = "60px";
            res.CSS.Box.Height = "60px";
            res.CSSUpdate();
            return res;
        }



        /// <summary>
        /// Returns the outer track, a 225x15 px grey bordered box; it also creates and stores
        /// _sizeLine, the inner fill whose width SetDriveSize sets as a percentage of that track.
        /// </summary>
        private OzGPC_Container SetContainer()
        {
            OzGPC_Container res = new OzGPC_Container
            {
                CSS =
                {
                    Box =
                    {
                        Width = "225px",
                        Height = "15px"
                    },
                    Background = 
                    {
                        ColorStr = "#E7E7E7"
                    },
                    Border =
                    {
                        Border = "1px solid #ccc"
                    }
                }
            };
            res.CSSUpdate();
            _sizeLine = new OzGPC_Container();
            _sizeLine.CSS.Box.Height = "15px";
            _sizeLine.CSSUpdate();
            res.Content = _sizeLine;
            return res;
        }

        /// <summary>
        /// Shared by the menu's Open and the tile's double-click; it passes the request on so the
        /// home page can navigate in answer to it.
        /// </summary>
        private void OpenJS(object sender, OzAjaxUpdateArgs e)
        {
            if (_home == null || Drive == null) return;

            _home.NavigateToDirectory(Drive, e.Request);
        }

        private void PropJS(object sender, OzAjaxUpdateArgs e)
        {
            if (_home == null || Drive == null) return;

            _home.ShowProperties(Drive);
        }

        /// <summary>
        /// The parent raises this for any of its items; only an OzFM_Drive equal to Drive triggers
        /// a refresh, and anything else is ignored.
        /// </summary>
        private void Device_OnItemUpdated(object sender, OzEventArgs<OzFM> e)
        {
            if (_isRefresh) return;
            _isRefresh = true;
            OzFM_Drive drive = e.Item as OzFM_Drive;
            if (drive != null && drive == Drive)
            {
                SetInformation(drive, true);
            }
            _isRefresh = false;
        }

        /// <summary>
        /// Total size is read from any item, but free space only from an OzFM_Drive, so other item
        /// types show 0 free. With isRefresh false, values are only set for the first render; with
        /// true, each changed control is also refreshed.
        /// </summary>
        private void SetInformation(OzFM drive, bool isRefresh = false)
        {
            if (drive == null) return;

            long total = drive.TotalSizeInBytes;
            long free = 0;

            OzFM_Drive driveVar = drive as OzFM_Drive;
            if (driveVar != null)
                free = driveVar.FreeSpaceInBytes;

            if (_driveLabel != null && _driveLabel.Text != drive.Name)
            {
                _driveLabel.Text = drive.Name;

                if (isRefresh)
                    _driveLabel.Refresh();
            }

            
            // Runs whether or not the name changed, since sizes can change on their own.
            SetSizeLabel(free, total, isRefresh);
        }

        /// <summary>
        /// Returns true only when the formatted text changed; the bar is recomputed only in that
        /// case, so a byte change too small to alter the formatted text leaves both the label and
        /// the bar untouched.
        /// </summary>
        private bool SetSizeLabel(long freeBytes, long totalBytes, bool isRefresh)
        {
            if (_sizeLabel == null)
                return false;

            string totalFormatted = CyneTraStrings.ReadableFileSize(totalBytes, CyneTraStrings.SizeUnit.SIMultiplyer);
            string statusText = CyneTraStrings.ReadableFileSize(freeBytes, CyneTraStrings.SizeUnit.SIMultiplyer) + " free of " + totalFormatted;

            if (_sizeLabel.Text != statusText)
            {
                _sizeLabel.Text = statusText;
                if (isRefresh)
                    _sizeLabel.Refresh();
                SetDriveSize(freeBytes, totalBytes);
                if (isRefresh && _sizeLine != null)
                    _sizeLine.Refresh();
                return true;
            }

            return false;
        }

        private void SetDriveSize(long freeBytes, long totalBytes)
        {
            if (_sizeLine == null)
                return;

            // Despite its name, this holds the used share: 25 GB free of 100 GB gives 100 - 25 =
            // 75, and 5 GB free gives 95.
            int freePercent = (int)(100 - 100.0 * freeBytes / totalBytes);

            // A bar below 90% used is blue; at 90% or more it turns red, so the 95 example above
            // shows red.
            if (freePercent < 90)
            {
                _sizeLine.CSS.Background.ColorStr = "#23A1DC";
                _sizeLine.CSS.Background.Background = "linear-gradient(90deg, #64bff5, #23A1DC)";
            }
            else
            {
                _sizeLine.CSS.Background.ColorStr = "#D92629";
                _sizeLine.CSS.Background.Background = "linear-gradient(90deg, #ff5858, #D92629)";
            }

            // The width is a percentage of the 225px track, so 75 gives a fill about 169px wide.
            _sizeLine.CSS.Box.Width = freePercent + "%";
            _sizeLine.CSSUpdate();
        }

        #endregion


        #region Dispose
        
        /// <summary>
        /// IsDisposed is checked again inside the lock so that two concurrent callers dispose only
        /// once. The parent subscription is removed first so the parent no longer calls into a
        /// disposed tile; menu items are disposed before their menu, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_device!=null)
                    _device.OnItemUpdated -= Device_OnItemUpdated;

                if (JS != null)
                    JS.OnDoubleClick -= OpenJS;


                if (_openDrive != null)
                {
                    if (_openDrive.JS != null)
                        _openDrive.JS.OnClick -= OpenJS;
                    _openDrive.Dispose();
                    _openDrive = null;
                }

                if (_propDrive != null)
                {
                    if (_propDrive.JS != null)
                        _propDrive.JS.OnClick -= PropJS;
                    _propDrive.Dispose();
                    _propDrive = null;
                }

                if (_driveContextMenu != null)
                {
                    _driveContextMenu.Dispose();
                    _driveContextMenu = null;
                }

                if (_driveLabel != null)
                {
                    _driveLabel.Dispose();
                    _driveLabel = null;
                }

                if (_sizeLabel != null)
                {
                    _sizeLabel.Dispose();
                    _sizeLabel = null;
                }

                if (_sizeLine != null)
                {
                    _sizeLine.Dispose();
                    _sizeLine = null;
                }
                base.Dispose();
            }
        }
        #endregion
    }
}

/*
 * Builds the desktop taskbar as a horizontal flex row of four parts: the start menu, the task
 * monitor, a vertical list of tray icons, and a group holding the TrayIcons list, the desktop link
 * and the clock. Tray icons are made by reflection from the types registered with
 * OzFeatureDesktop. They come first from a snapshot taken in the constructor, then one by one
 * through the OnTrayIconAdded event. Each render calls InitDesktop before the base class renders
 * the children.
 */
using System;
using System.Collections.Generic;
using Ozeki.GUI.Elements;
using Ozeki.GUI.Common;

namespace Ozeki
{
    /// <summary>
    ///  Taskbar in the desktop
    /// </summary>
    public class OzGPC_Taskbar : OzGPC_List
    {
       
        /// <summary>
        /// The Menu.
        /// </summary>
        public OzGPC_StartMenu StartMenu;

        /// <summary>
        /// The vertical list of open tasks.
        /// </summary>
        public OzGPC_TaskMonitor TaskMonitor;

        /// <summary>
        /// The system tray icon list.
        /// </summary>
        public OzGPC_TrayIconList TrayIcons;

        /// <summary>
        /// Receives the icons built from registered tray icon types and also serves as the lock
        /// that keeps the initial fill and later event-driven additions from running at the same
        /// time.
        /// </summary>
        OzGPC_List trayIconList;

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzGPC_Taskbar()
        {
            Orientation = OzListItemType.Horizontal_Flex;
            ItemDistance = "5px";

            SetCSSStyle();

            //Start
            Add(CreateStartMenu());

            //Task List
            Add(CreateTaskMonitor());

            //Tray
            Add(createTrayIcons());

            //Desktop show/hide and clock
            Add(createDesktopHideAndClock());           
        }

        private void SetCSSStyle()
        {
            // Space_Between pushes the start menu to the left edge and the desktop/clock group to
            // the right, with the task monitor between them.
            CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();
        }

        /// <summary>
        /// Creates the Menu.
        /// </summary>
        /// <returns>A GPC to display the menu.</returns>
        OzGPC CreateStartMenu()
        {
            StartMenu = new OzGPC_StartMenu();
            // The right border and padding separate the start menu from the task list, matching
            // the border on the desktop link.
            StartMenu.CSS.Border.BorderRight = "1px solid #b3b3b3";
            StartMenu.CSS.Border.Radius = "initial";
            StartMenu.CSS.Box.PaddingRight = "5px";
            StartMenu.CSSUpdate();

            return StartMenu;
        }

        /// <summary>
        /// Creates the task monitor.
        /// </summary>
        /// <returns>A GPC to display a list of tasks.</returns>
        OzGPC CreateTaskMonitor()
        {
            TaskMonitor = new OzGPC_TaskMonitor();
            return TaskMonitor;
        }

        private OzGPC createTrayIcons()
        {
            TrayIcons = new OzGPC_TrayIconList();

            trayIconList = new OzGPC_List();
            trayIconList.Orientation = OzListItemType.Vertical;
            trayIconList.ItemDistance = "0";
            // The trayIconList lock is held across the whole initial fill, so an OnTrayIconAdded
            // call arriving meanwhile waits in the handler until the snapshot's icons have been
            // added.
            lock (trayIconList)
            {
                // The copy is taken and the handler attached while the feature's tray icon lock is
                // held. Icons are built only after unlocking.
                OzFeatureDesktop.Instance.TrayIcons_Lock();

                Type[] tias = OzFeatureDesktop.Instance.TrayIcons_GetCopy();

                //Instance_OnTrayIconAdded handles updates on the icon list after the initial load.
                OzFeatureDesktop.Instance.OnTrayIconAdded += Instance_OnTrayIconAdded;

                OzFeatureDesktop.Instance.TrayIcons_UnLock();

                foreach (Type type in tias)
                    createTrayIcon(type, trayIconList);
            }

            return trayIconList;
        }

        private void Instance_OnTrayIconAdded(object sender, OzEventArgs<Type> e)
        {
            if (trayIconList == null) return;

            // The lock matches the one in createTrayIcons. Refresh is then called outside it so
            // the new icon appears on a page that is already loaded.
            lock (trayIconList)
            {
                createTrayIcon(e.Item, trayIconList);
            }

            trayIconList.Refresh();
        }

        private void createTrayIcon(Type t, OzGPC_List trayConnectionList)
        {
            try
            {
                // CreateInstance needs a public parameterless constructor. A type that is not an
                // OzGPC yields null and is skipped. Any exception is logged, so one failing icon
                // does not stop the others.
                OzGPC gpc = Activator.CreateInstance(t) as OzGPC;
                if (gpc != null)
                {
                    trayConnectionList.Add(gpc);
                }
            }
            catch(Exception x)
            {
                OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Error, 
                    "Could not create tray icon: " + t.Name + ". " + x.Message);
            }
        }

        /// <summary>
        /// The TrayIcons list is placed here inside this right-hand group, apart from trayIconList,
        /// which the constructor adds directly to the row.
        /// </summary>
        OzGPC createDesktopHideAndClock()
        {
            //Create a list to contain desktop hide/show and clock
            OzGPC_List ls_desktopHideAndClock = new OzGPC_List();
            ls_desktopHideAndClock.Orientation = OzListItemType.Horizontal;
            ls_desktopHideAndClock.ItemDistance = "5px";
            ls_desktopHideAndClock.CSS.Box.AlignItems = BoxAlignItems.Center;
            ls_desktopHideAndClock.CSSUpdate();

            //Tray Icons List
            ls_desktopHideAndClock.Add(TrayIcons);

            
            //Desktop
            ls_desktopHideAndClock.Add<OzGPC_DesktopShowHide>(new OzGPC_DesktopShowHide());

            //Clock
            OzGPC_Clock cl = new OzGPC_Clock(false);
            ls_desktopHideAndClock.Add<OzGPC_Clock>(cl);
            
            return ls_desktopHideAndClock;
        }
        

        /// <summary>
        /// InitDesktop runs on every render of the taskbar, before the children. The Page_Desktop
        /// it returns is not used here.
        /// </summary>
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            Page_Desktop pg = null;
            OzFeatureDesktop.Instance.InitDesktop(requestParams, out pg);
            base.IndexB(requestParams);
        }

        #region Disposing resources

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public override void Dispose()
        {
            // The unlocked check gives a fast exit. The second check under SYNC makes sure
            // concurrent Dispose calls release the children only once.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (StartMenu != null)
                {
                    StartMenu.Dispose();
                    StartMenu = null;
                }

                if (TaskMonitor != null)
                {
                    TaskMonitor.Dispose();
                    TaskMonitor = null;
                }

                // The feature singleton's event holds a reference to this handler. Removing it
                // stops new tray icons from being added to a disposed taskbar.
                OzFeatureDesktop.Instance.OnTrayIconAdded -= Instance_OnTrayIconAdded;

                base.Dispose();
            }
        }

        #endregion
    }
    /// <summary>
    /// Places a new taskbar as the content of a footer bar.
    /// </summary>
    public class OzGPC_TaskbarContainer : OzGPC_BlueStatusFooter
    {
        public OzGPC_TaskbarContainer()
        {
            Content = new OzGPC_Taskbar();
        }
    }
}

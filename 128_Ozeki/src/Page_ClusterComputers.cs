namespace Ozeki
{
    /// <summary>
    /// Configuration > Computers: the computers of the cluster (address, cluster port, role) and
    /// their state.
    /// </summary>
    public class Page_ClusterComputers : OzGPC_List
    {
        public Page_ClusterComputers()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Padding = "10px";
            CSSUpdate();

            OzGPC_SectionTitle title = new OzGPC_SectionTitle("Computers");
            title.Content = new OzGPC_Label("Please add every computer of the cluster, this one too: its IP address and the port its cluster service listens on.");
            title.CSS.Box.Width = "100%";
            title.CSSUpdate();
            Add(title);
            Add(OzClusterComputerManager.Instance.Admin(), "100%");
        }
    }

    /// <summary>
    /// Configuration > Synchronized services: the services the master runs and the slaves keep
    /// stopped.
    /// </summary>
    public class Page_ServiceSelector : OzGPC_List
    {
        public Page_ServiceSelector()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Padding = "10px";
            CSSUpdate();
            Add(OzSynchronizedServiceManagerSelected.Instance.Admin(), "100%");
        }
    }

    /// <summary>
    /// The cluster app's toolbar; button keys are the app's page names.
    /// </summary>
    public class OzGPC_ToolbarForCluster : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForCluster(OzApp app, object param)
        {
            string prefix = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, prefix, OzTargetPage._self);
            AddSeparator(false);
            AddIcon(OzAppCluster.PageName_Computers, new OzGPC_ToolbarButton("LCDMonitor_top_menu.svg", "Computers"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppCluster.PageName_SynchronizedServices, new OzGPC_ToolbarButton("Wrench_top_menu.svg", "Services"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppCluster.PageName_SynchronizedFolders, new OzGPC_ToolbarButton("Floppy_top_menu.svg", "Files"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppCluster.PageName_Alerts, new OzGPC_ToolbarButton("Alerts_top_menu.png", "Alerts"), false, false, prefix, OzTargetPage._self);
        }
    }
}

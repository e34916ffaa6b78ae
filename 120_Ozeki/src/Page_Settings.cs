/*
 * Shows the given manager's configuration items in a full-width grid-with-form admin panel, and by
 * default filters out entries whose Hidden flag is set.
 */
namespace Ozeki
{
    public class Page_Settings : OzGPC_List
    {
        private OzItemManager<OzConf> _configManager;

        // constructor
        public Page_Settings(OzItemManager<OzConf> configManager)
        {
            _configManager = configManager;

            CSS.Box.Width = "100%";
            CSSUpdate();

            // The `as` cast gives null unless Admin returns an OzGPC_GWF<OzConf>, and the next
            // line would then throw.
            OzGPC_GWF<OzConf> adminPanel = _configManager.Admin(OzEntityDescription<OzConf>.Get, OzAdminType.GridWithForm) as OzGPC_GWF<OzConf>;
            adminPanel.Grid.FilterManager.Filter.Default = x => !x.Hidden;

            Add(adminPanel, "100%", "auto");

        }


    }
}

/*
 * Shows the configuration admin grid for OzConf entries at full width, with a default filter that
 * hides entries marked Hidden.
 */
namespace Ozeki
{
    public class Page_SystemSettings : OzGPC_List
    {
        public Page_SystemSettings()
        {
            CSS.Box.Width = "100%";

            CSSUpdate();

            var settings = OzConfigManager.Instance.Admin(OzEntityDescription<OzConf>.Get) as OzGPC_GWF<OzConf>;

            settings.Grid.FilterManager.Filter.Default = x => x.Hidden == false;

            Add(settings,"100%","auto");


        }
    }
}

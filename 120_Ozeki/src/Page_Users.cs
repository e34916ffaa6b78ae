/*
 * Shows a full-width user grid with form, limited to OzUser entries whose visibility casts to 1
 * and whose power host holds OzPowerGUIAccess.
 */
namespace Ozeki
{
    public class Page_Users : OzGPC_List
    {
        public Page_Users()
        {
            CSS.Box.Width = "100%";

            CSSUpdate();

            var gwf = OzUserManager.Instance.Admin(OzEntityDescription<OzUser>.Get, OzAdminType.GridWithForm,
                filter: x => (int)x.GetVisiblity()==1 && x is OzUser && x.PowerHost.HasPower<OzPowerGUIAccess>()
                );

            Add(gwf, "100%","auto");
        }
    }
}

/*
 * Shows the installed-software manager's admin view as a full-width page with automatic height.
 */
namespace Ozeki
{
    public class Page_InstalledParts : OzGPC_List
    {
        public Page_InstalledParts()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            Add(OzProductSoftwareInstalledManager.Instance.Admin(), "100%", "auto");
        }
    }
}

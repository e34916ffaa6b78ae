/*
 * A fixed 350px wide container holding the quick start menu, with the given page marked as
 * selected.
 */
namespace Ozeki
{
    public class Page_QuickStart_SMSWall : OzGPC_Container
    {
        public Page_QuickStart_SMSWall(string page)
        {
            this.CSS.Box.Width = "350px";
            this.CSS.Box.MinWidth = "350px";
            this.CSSUpdate();
            this.Content = new Page_QuickStart_SMSWall_Main(page);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}

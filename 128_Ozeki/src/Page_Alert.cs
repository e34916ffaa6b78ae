/*
 * Hosts the cluster alert manager's admin view in a responsive list that grows to fill the
 * available space.
 */
namespace Ozeki
{
    /// <summary> Page that lists the cluster alerts.</summary>
    public class Page_Alert : OzGPC_List
    {
        public Page_Alert()
        {

            setCSS();
            this.Add(OzClusterAlertManager.Instance.Admin());
        }
        private void setCSS()
        {
            this.IsResponsive = true;
            this.CSS.Box.Flex = "1";
            this.CSSUpdate();
        }
    }
}

/*
 * Full-width flex list whose only child is a dialer-job details view bound to the bulk messenger's
 * DialerJobManager, added at full width and automatic height.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.GUI;
using Ozeki.Ext.Business;

namespace Ozeki
{
    public class Page_BulkMessenger_DialerJob_SendDetails : OzGPC_List
    {
        public Page_BulkMessenger_DialerJob_SendDetails()
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Display = BoxDisplay.Flex;
            this.CSS.Box.Flex = "1";
            this.CSSUpdate();

            this.Add(new Page_DialerJobDetails<OzDialerJob>(FenreRaBulkMessenger.Instance.DialerJobManager),"100%","auto");

        }
    }
}

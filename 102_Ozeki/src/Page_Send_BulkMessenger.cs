/*
 * Lays out the send page horizontally: the left navigation given 'Send', beside a dialer job list
 * bound to the bulk messenger's DialerJobManager.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.GUI;
using Ozeki.Ext.Business;


namespace Ozeki
{
    public class Page_Send_BulkMessenger : OzGPC_List
    {
        public Page_Send_BulkMessenger()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            this.Add(new Page_BulkMessenger_LeftNavigation("Send"));
            this.Add(new Page_DialerJobs<OzDialerJob>(FenreRaBulkMessenger.Instance.DialerJobManager));
        }
    }
}

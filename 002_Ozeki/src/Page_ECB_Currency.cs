/*
 * Builds a list page over the OzECB_Manager singleton's exchange items, adding a currency filter
 * on Name, From and To date filters and a button whose click refreshes the manager. Dispose
 * detaches the click handler and disposes the button once, guarded by SYNC.
 */
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ECB_Currency : OzGPC_List
    {

        private OzGPC_Button _downloadBtn;

        public Page_ECB_Currency()
        {
            Page_Manager<OzExchange> page = new Page_Manager<OzExchange>(OzECB_Manager.Instance);
            // The as cast yields null unless the manager page's Page is an OzGPC_GWF of
            // OzExchange, and the following lines would then throw.
            OzGPC_GWF<OzExchange> oz = page.Page as OzGPC_GWF<OzExchange>;
            _downloadBtn = new OzGPC_Button("Download from ECB");
            _downloadBtn.JS.OnClick += Download_OnClick;
            oz.Grid.FilterManager.AddComboGenericFilter("Currency", (OzExchange x) => x.Name);
            oz.Grid.FilterManager.AddDatetimeFilter("From", new OzGPC_CurrencyFromDate(oz.Grid.Filter));
            oz.Grid.FilterManager.AddDatetimeFilter("To", new OzGPC_CurrencyToDate(oz.Grid.Filter));
            oz.Grid.ActionsButtons.Add(_downloadBtn);
            Add(page);

        }

        private void Download_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzECB_Manager.Instance.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (_downloadBtn != null)
                {
                    if (_downloadBtn.JS != null)
                    {
                        // Unsubscribing before disposal keeps the button's event from holding a
                        // reference to this page.
                        _downloadBtn.JS.OnClick -= Download_OnClick;
                    }
                    _downloadBtn.Dispose();
                    _downloadBtn = null;
                }
                base.Dispose();
            }
        }
    }
}

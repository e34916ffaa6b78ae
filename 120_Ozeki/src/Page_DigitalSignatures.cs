using Ozeki.Security;

namespace Ozeki
{
    /// <summary>
    /// Groups three certificate tools as tabs: creating a CA certificate, creating and signing a
    /// certificate, and verifying one.
    /// </summary>
    public class Page_DigitalSignatures : OzGPC_TabControl
    {
        public Page_DigitalSignatures()
        {
            this.AddTab("Create Certificate Autority Cert", new OzGPC_CertCA());
            this.AddTab("Create and sign cert", new OzGPC_CertSigned());
            this.AddTab("Verify cert", new OzGPC_RSAVerifyCert());
        }

    }

    /// <summary>
    /// GPC element for testing reading certificates bind to a given IP-Port pair.
    /// </summary> 
    public class OzGPC_SslBindingByEndPoint : OzGPC_List
    {
        private OzLogSource _logSource = null;
        private OzGPC_GForm _form = null;
        /// <summary>
        /// Gets the item collection.
        /// </summary>
        public OzItemManager<OzSSLBindingInformation> Provider { get; private set; }
        /// <summary>
        /// Gets the endpoint whose binding is searched.
        /// </summary>
        public OzEndPoint EndPoint { get; private set; }

        public OzGPC_SslBindingByEndPoint()
            : base()
        {
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "20px";
            this._logSource = OzLogSource.Create("OzGPC_SslBindingByEndPoint");
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("Find binding", "You can search for any certificate bind belonging to an IP-Port pair.");
            this.Add(title);
            OzEndPoint ep = new OzEndPoint();
            this.EndPoint = ep;

            OzGForm_Style style = new OzGForm_Style()
            {
                GroupBoxWidth = "100%",
                ButtonType = OzButtonSet.OkCancel,
                DisplayStyle = OzFormStyle.FullForm
            };

            OzFormFactory factory = new OzFormFactory("");
            // The form edits the endpoint object directly and raises OnModify on submit, which
            // drives the lookup.
            this._form = factory.Create(ep, style);
            this._form.OnModify += Form_OnModify;
            this.Add(this._form);

            // The grid shows this collection, so changes to it through Form_OnModify appear after
            // the panel refresh.
            this.Provider = new OzItemManager<OzSSLBindingInformation>();
            OzGPC_Grid<OzSSLBindingInformation> grid = new OzGPC_Grid<OzSSLBindingInformation>(Provider);
            grid.GenerateTable();
            this.Add(grid, "100%", "auto");
        }

        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // Takes the endpoint from the event, replacing the one created in the constructor.
            this.EndPoint = (OzEndPoint)e.Item;
            System.Net.IPAddress ipAddress;
            if (System.Net.IPAddress.TryParse(EndPoint.IPAddress, out ipAddress))
            {
                // Clears old results only after the address parses, so a bad entry keeps the
                // previous result visible.
                this.Provider.Clear();
                try
                {
                    OzSSLBindingInformation binding = OzHttpSSLBindingManager.Instance.ListBindingByEndpoint(new System.Net.IPEndPoint(ipAddress, this.EndPoint.PortNumber));
                    // An endpoint with no binding leaves the grid empty; at most one binding is
                    // ever listed.
                    if (binding != null)
                        this.Provider.Add(binding);
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    // Win32 errors from the binding lookup are logged and the grid still
                    // refreshes, showing it empty.
                    OzLoggerAdvanced.LogException(this._logSource, exception, "An error occured ");
                }
                this.Refresh();
            }
            else
                OzLogger.Log(_logSource, LogLevel.Debug, "The entered IP address and/or port number are not valid.");
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;
            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;
                if (this._form != null)
                {
                    // Unsubscribes before disposing so the form can no longer call back into this
                    // panel.
                    this._form.OnModify -= Form_OnModify;
                    this._form.Dispose();
                    this._form = null;
                }
                this.Provider?.Dispose();
                this.Provider = null;
                this._logSource = null;
                base.Dispose();
            }
        }
    }
}

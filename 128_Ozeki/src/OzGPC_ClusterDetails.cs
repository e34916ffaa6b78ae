/*
 * Shows a section headed by the cluster role label, containing an HTML explanation of failover
 * clustering that switches between a short text and a long text. The short text embeds the markup
 * of a (more) label and the long text that of a (close) label. Each of these labels has a click
 * handler that swaps the info label's content and refreshes it. Dispose detaches both handlers and
 * disposes the two link labels before the base cleanup.
 */
namespace Ozeki
{
    /// <summary> This GPC displays information about the details. </summary>
    public class OzGPC_ClusterDetails : OzGPC_List
    {
        /// <summary> Constructor. </summary>
        public OzGPC_ClusterDetails()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "5px";

            _section = new OzGPC_ClusterRoleLabel();

            _sectionContent = new OzGPC_Container();
            OzGPC_List content = new OzGPC_List();

            moreLink = new OzGPC_Label("(more)");
            moreLink.CSS.Color.Color = OzColor.Blue;
            moreLink.CSS.Basic.Cursor = BasicUICursor.Pointer;
            moreLink.CSSUpdate();
            // Initialises the client click script, so clicks on the label raise the OnClick event
            // handled on the server.
            moreLink.JS.Script.InitScript(OzScriptType.OnClick);
            moreLink.JS.OnClick += MoreLink_OnClick;

            closeLink = new OzGPC_Label("(close)");
            closeLink.CSS.Color.Color = OzColor.Blue;
            closeLink.CSS.Basic.Cursor = BasicUICursor.Pointer;
            closeLink.CSSUpdate();
            closeLink.JS.Script.InitScript(OzScriptType.OnClick);
            closeLink.JS.OnClick += CloseLink_OnClick;

            // Built after the links are styled and wired because GetHTML takes their markup at
            // this moment; style changes made to moreLink later do not reach this string.
            _shortInfo = "In a failover cluster you have two computers a master and a slave. The slave computer is only used if the master computer's hardware dies. " + moreLink.GetHTML(null);
                
            _longInfo = "In a failover cluster you have two computers a master and a slave. The slave computer is only used if the master computer's hardware dies." +
"<br/><br/>To have a redundant system, you need to install your service (for example Ozeki SMS Gateway) on both computers. By default your service will run on the master computer, and it will not run on the slave computer. You also have to install Ozeki Cluster on both computers." +
"<br/><br/>If the hardware of the first computer dies, the Ozeki Cluster instance on the second computer will start the service, and it will take over the IP address associated with the service." +
"<br/><br/>If any of the two computer dies, you will get an <a href=\"?a=Alerts\">alert</a> in e-mail.<br/><br/>" +
" The cluster IP address is assigned to the service not to the computer. This IP address is automatically moved to the next computer if the first computer brakes down, and the second computer takes over. Please define a cluster IP address! " + 
closeLink.GetHTML(null);

            // Html mode lets the embedded link markup and the alerts anchor render as elements.
            _infoLabel = new OzGPC_Label(_shortInfo, OzGPC_Label.ContentMode.Html);

            // The links are hidden only after their HTML has been embedded, so the copies inside
            // the info texts stay visible while the standalone labels added below are not
            // displayed.
            moreLink.CSS.Box.Display = BoxDisplay.None; moreLink.CSSUpdate();
            closeLink.CSS.Box.Display = BoxDisplay.None; closeLink.CSSUpdate();

            content.Add(_infoLabel);
            _sectionContent.Content = content;

            _section.Content = _sectionContent;
            this.Add(_section, "100%", "auto");
            this.Add(moreLink);
            this.Add(closeLink);
  
        }

        /// <summary>
        /// Resets to the short text only if something else is shown, so repeated clicks cause no
        /// extra client refresh.
        /// </summary>
        private void CloseLink_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_infoLabel.DangerousHtml != _shortInfo)
            {
                _infoLabel.DangerousHtml = _shortInfo;
                _infoLabel.Refresh();
            }
        }

        /// <summary>
        /// Same pattern as CloseLink_OnClick: content is replaced and refreshed only when the long
        /// text is not already shown.
        /// </summary>
        private void MoreLink_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_infoLabel.DangerousHtml != _longInfo)
            {
                _infoLabel.DangerousHtml = _longInfo;
                _infoLabel.Refresh();
            }
        }

        /// <summary>
        /// Both texts are fixed after construction and compared by value in the click handlers to
        /// tell which one is displayed.
        /// </summary>
        private string _longInfo;
        private OzGPC_ClusterRoleLabel _section;
        private OzGPC_Container _sectionContent;
        private string _shortInfo;
        private OzGPC_Label _infoLabel;

        private OzGPC_Label moreLink;
        private OzGPC_Label closeLink;
        /// <summary>
        /// IsDisposed is checked both before and inside the SYNC lock, so concurrent calls dispose
        /// only once. Handlers are removed before each label is disposed, and the fields are nulled
        /// so a repeated pass skips them.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (moreLink != null)
                {
                    moreLink.JS.OnClick -= MoreLink_OnClick;
                    moreLink.Dispose();
                    moreLink = null;
                }
                if (closeLink != null)
                {
                    closeLink.JS.OnClick -= CloseLink_OnClick;
                    closeLink.Dispose();
                    closeLink = null;
                }
                base.Dispose();
            }
        }
    }

}

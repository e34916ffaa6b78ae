/*
 * Shows the installed network connections, apart from the Any entry, in a captioned box whose add
 * icon links to the driver install page, with a footer that counts them. The list query and the
 * count in IndexB apply the same type filter, and IndexB sets the footer text before the base
 * renders. The caption, icon and add text come from the gateway app when one was given, otherwise
 * from fixed fallbacks.
 */
using Ozeki.Common;
using System.Collections.Generic;
using System.Linq;
namespace Ozeki
{
    public class OzGPC_ServiceProviderList : OzGPC_ConnectionList
    {
        /// <summary>
        /// Same text as OzAppGw.PageName_Gateway_DriverInstall, so the add link becomes "?a=Driver
        /// install" followed by a no-cache string.
        /// </summary>
        private const string InstallConnectionLink = "Driver install";
        private OzGPC_Label _countLabel;
        private OzAppGw _app;
        public OzGPC_ServiceProviderList() :
            base()
        {
            base.Init();
        }
        public OzGPC_ServiceProviderList( OzAppGw app ) :
            base()
        {
            // Set before base.Init so the overridden properties read during initialization already
            // see the app.
            _app = app;
            base.Init();
            DisplayMPMLabels = _app.DisplayMPMLabels();
        }
        /// <summary>
        /// Empty so a call through the virtual Init does nothing; the constructors call base.Init
        /// directly.
        /// </summary>
        protected override void Init()
        {
            // do nothing
        }
        public override string AddPageName
        {
            get
            {
                return InstallConnectionLink;
            }
        }
        protected override void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon( Title, Icon );
            CaptionRight.Content = new OzGPC_AddIcon( "?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), OzAppSMSGw_Resources.AddGif );
        }
        public override string Icon
        {
            get
            {
                if( _app == null )
                {
                    return OzAppSMSGw_Resources.FrontIcoTower;
                }
                else
                {
                    return _app.Icon_ConnectionPanelTitle();
                }
            }
        }
        public override string Title
        {
            get
            {
                if( _app == null )
                {
                    return "Connections";
                }
                else
                {
                    return _app.Text_ConnectionPanelTitle();
                }
            }
        }
        public override string AddText
        {
            get
            {
                if( _app == null )
                {
                    return "Add new connection...";
                }
                else
                {
                    return _app.Text_ConnectionPanelAdd();
                }
            }
        }
        /// <summary>
        /// Keeps entries that implement IOzSMSNetConnection and are not OzC_Any, ordered by type
        /// name and then by name.
        /// </summary>
        protected override List<OzC> CreateFilterConnectionList()
        {
            return OzConnectionManager.Instance.Select()
                .Where( x => ( x is IOzSMSNetConnection ) && !( x is OzC_Any ) )
                .Query()
                .OrderBy( c => c.EntityDescription.NiceTypeName )
                .ThenBy( c => c.Name )
                .ToList();
        }
        protected override OzGPC CreateCustomFooter( int fileteredCount )
        {
            return _countLabel = new OzGPC_Label();
        }
        /// <summary>
        /// Chooses the footer text by count; with the default text, 0 gives "Please install a
        /// connection!", 1 gives "1 connection installed" and 4 gives "4 connections installed".
        /// </summary>
        public override void IndexB( OzHttpRequestParams requestParams )
        {
            string text = "connection";
            if( _app != null )
            {
                text = _app.Text_Connection();
            }
            int itemCount = OzConnectionManager.Instance.Select().Where( x => ( x is IOzSMSNetConnection ) && !( x is OzC_Any ) ).Length;
            if( itemCount == 0 )
            {
                _countLabel.Text = "Please install a " + text + "!";
            }
            else if( itemCount > 1 )
            {
                _countLabel.Text = itemCount.ToString() + " " + text + "s installed";
            }
            else
            {
                _countLabel.Text = itemCount.ToString() + " " + text + " installed";
            }
            base.IndexB( requestParams );
        }
    }
}

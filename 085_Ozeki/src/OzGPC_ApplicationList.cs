/*
 * Shows the installed users and applications in a captioned box with an add icon and a count
 * footer. Entries come from the connection manager, are kept only when filterConnection accepts
 * them, and are sorted by type name and then by name. CreateCustomFooter creates the footer label,
 * and IndexB fills it using the same filter before the base renders. The title, icon and add text
 * come from the gateway app when one was given, otherwise from fixed fallbacks.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ozeki
{
    public class OzGPC_ApplicationList : OzGPC_ConnectionList
    {
        /// <summary>
        /// Null when the parameterless constructor was used; every property that depends on the app
        /// checks for that.
        /// </summary>
        private OzAppGw _app;
        /// <summary>
        /// Created in CreateCustomFooter, then written on each IndexB call.
        /// </summary>
        private OzGPC_Label _countLabel;
        public OzGPC_ApplicationList() :
            base()
        {
            base.Init();
        }
        /// <summary>
        /// Assigns _app before running the base Init, so anything that Init reads through the
        /// overridden properties already sees the app; DisplayMPMLabels is copied from the app
        /// afterwards.
        /// </summary>
        public OzGPC_ApplicationList( OzAppGw app ) :
            base()
        {
            _app = app;
            base.Init();
            DisplayMPMLabels = _app.DisplayMPMLabels();
        }
        /// <summary>
        /// Left empty so a call through the virtual Init does nothing; the constructors run
        /// base.Init themselves once _app is set.
        /// </summary>
        protected override void Init()
        {
            // do nothing
        }
        public override string AddPageName
        {
            get
            {
                return OzAppGw.PageName_Gateway_UserInstall;
            }
        }
        public override string Title
        {
            get
            {
                if( _app == null )
                {
                    return "Users and applications";
                }
                else
                {
                    return _app.Text_AppPanelTitle();
                }
            }
        }
        public override string AddText
        {
            get
            {
                if( _app == null )
                {
                    return "Add new user/application...";
                }
                else
                {
                    return _app.Text_AddPanelAdd();
                }
            }
        }
        /// <summary>
        /// Sorted by the entity's NiceTypeName and then by Name, so entries of the same type appear
        /// in name order.
        /// </summary>
        protected override List<OzC> CreateFilterConnectionList()
        {
            return OzConnectionManager.Instance.Select()
                .Where( c => filterConnection( c ) )
                .Query()
                .OrderBy( c => c.EntityDescription.NiceTypeName )
                .ThenBy( c => c.Name )
                .ToList();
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
                    return OzAppSMSGw_Resources.FrontIcoUser;
                }
                else
                {
                    return _app.Icon_AppPanelTitle();
                }
            }
        }
        protected override OzGPC CreateCustomFooter( int fileteredCount )
        {
            return _countLabel = new OzGPC_Label();
        }
        /// <summary>
        /// Counts the filtered entries and sets the footer text before the base renders. With the
        /// default app text, 1 gives "1 user/application installed" and 3 gives "3
        /// user/applications installed"; 0 takes the singular branch.
        /// </summary>
        public override void IndexB( OzHttpRequestParams requestParams )
        {
            string text = "users/application";
            if( _app != null )
            {
                text = _app.Text_Application();
            }
            int itemCount = OzConnectionManager.Instance.Select().Where( c => filterConnection( c ) ).Query().Count;
            if( itemCount > 1 )
            {
                _countLabel.Text = itemCount.ToString() + " " + text + "s installed";
            }
            else
            {
                _countLabel.Text = itemCount.ToString() + " " + text + " installed";
            }
            base.IndexB( requestParams );
        }
        /// <summary>
        /// Both the list query and the footer count use this filter, so they agree; the ID checks
        /// lower-case the ID first, so "Guest@LocalHost" is rejected as well.
        /// </summary>
        private bool filterConnection( OzC c ) // Lekérdezéshez
        {
            if( !( c is IOzSMSApplication ) )                   // csak smsApp lehet
            {
                return false;
            }
            if( c is IOzSMSNetConnection )                      // nem smsNetConnection
            {
                return false;
            }
            if( c is OzC_Any )                                  // nem lehet Any
            {
                return false;
            }
            if( c.ID.ToLowerInvariant() == "guest@localhost" )  // nem lehet GUEST app
            {
                return false;
            }
            if( c.ID.ToLowerInvariant() == "chatclient@localhost" )
            {
                return false;
            }
            if( c.GetVisiblity() == Ozeki.OzVisibility.Hidden )
            {
                return false;
            }
            if (c is OzUser && c.Domain != "localhost")         // csak a saját dómén userek
            {
                return false;
            }
            return true;
        }
    }
}

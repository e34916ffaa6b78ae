/*
 * Lists installed SMS network connections, leaving out OzC_AnySMSServiceProvider instances, sorted
 * by type name and then by name. The caption links to the driver install page, and a footer label
 * shows how many connections are installed. CreateCustomFooter creates that label, and IndexB sets
 * its text on every request before the base renders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ServiceProviderList : OzGPC_ConnectionList
    {
        private const string InstallConnectionLink = "Driver install";

        private OzGPC_Label _countLabel;

        public override string AddPageName
        {
            get { return InstallConnectionLink; }
        }

	    protected override void InitCaption()
	    {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, FenreRaSMSGw_Resources.FrontIcoTower, false);
            // A random no-cache string is appended to the link, so each render gives a distinct
            // URL.
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(), FenreRaSMSGw_Resources.AddGif);
	    }
	    

        public override string Title
        {
            get
            {
                return "Connections";
            }
        }

        public override string AddText
        {
            get
            {
                return "Add new connection...";
            }
        }

        protected override List<OzC> CreateFilterConnectionList()
        {
            return OzConnectionManager.Instance
                .Select()
                .Where(x=> x is IOzSMSNetConnection && !(x is OzC_AnySMSServiceProvider))
                .Query()
                .OrderBy(c => c.EntityDescription.NiceTypeName)
                .ThenBy(c => c.Name)
                .ToList();
        }

        protected override OzGPC CreateCustomFooter(int fileteredCount)
        {
            // Keeps the label in _countLabel, because IndexB sets its text later and so needs this
            // method to have run first.
            return _countLabel = new OzGPC_Label();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Uses the same filter as CreateFilterConnectionList, so the footer count matches the
            // listed connections.
            int connectionsCount = OzConnectionManager.Instance
                .Select()
                .Where(x => x is IOzSMSNetConnection && !(x is OzC_AnySMSServiceProvider))
                .Length;
            // For example, 0 gives the install prompt, 1 gives "1 connection installed" and 4
            // gives "4 connections installed".
            if (connectionsCount == 0)
            {
                _countLabel.Text = "Please install a connection!";
            }
            else if(connectionsCount > 1)
            {
                _countLabel.Text = connectionsCount + " connections installed";
            }
            else
            { 
                _countLabel.Text = connectionsCount + " connection installed";
            }
            base.IndexB(requestParams);
        }
    }
}

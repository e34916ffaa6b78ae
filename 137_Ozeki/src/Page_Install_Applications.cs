/*
 * Supplies the users-and-applications side of the install pages. The install list turns each
 * available type into an item linking to InstallSoloUser with the type name. The application list
 * shows installed SMS applications and users chosen by filterConnection, with a count footer. The
 * install page puts that list on the left and the SMS application type selector on the right.
 */
using Ozeki.Common;
using Ozeki.Libs.NiceGrid;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ApplicationInstallList : OzGPC_BlueInstallList
    {
        protected override OzGPC CreateInstallItem(Type type)
        {
            string getUrl = "?a=InstallSoloUser&typetoinstall=" + CyneTraStrings.UrlEncode(type.Name);
            return new OzGPC_BlueInstallItem(type, getUrl);
        }
    }
    
    public class OzGPC_ApplicationList : OzGPC_ConnectionList
    {
        private OzGPC_Label _countLabel;
        
        public override string PageName
        {
            get { return "User install"; }
        }

        public override string Title
        {
            get { return "Users and applications"; }
        }

        public override string AddText
        {
            get { return "Add new user/application..."; }
        }

        protected override List<OzC> CreateFilterConnectionList()
        {
            return OzConnectionManager.Instance.Select()
                .Where(c => filterConnection(c))
                .Query()
                .OrderBy((OzC c) => c.EntityDescription.NiceTypeName)
                .ThenBy((OzC c) => c.Name)
                .ToList();
        }
        
        /// <summary>
        /// The new label is kept in _countLabel so IndexB can set its text. The base class calls
        /// this on construction and on every count change, so the field always holds the current
        /// footer.
        /// </summary>
        protected override OzGPC CreateCustomFooter(int fileteredCount)
        {
            return _countLabel = new OzGPC_Label();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Counts again with the same filter. A count of 0 or 1 gives the singular wording,
            // e.g. "1 user installed", while 2 gives "2 users/applications installed".
            var count = OzConnectionManager.Instance.Select()
                .Where(c => filterConnection(c)).Length;
            
            if (count > 1)
            {
                _countLabel.Text = count + " users/applications installed";
            }
            else
            {
                _countLabel.Text = count + " user installed";
            }
            base.IndexB(requestParams);
        }

        /// <summary>
        /// Admits only IOzSMSApplication connections that are not OzC_AnyModbusUser, not
        /// guest@localhost or chatclient@localhost (case-insensitive) and not DeepHidden. An OzUser
        /// is admitted only when its Domain equals "localhost" exactly.
        /// </summary>
        private bool filterConnection(OzC c)
        {
            if (!(c is IOzSMSApplication))
            {
                return false;
            }
            if (c is OzC_AnyModbusUser)
            {
                return false;
            }
            if (c.ID.ToLowerInvariant() == "guest@localhost")
            {
                return false;
            }
            if (c.ID.ToLowerInvariant() == "chatclient@localhost")
            {
                return false;
            }

            if (c.GetVisiblity() == OzParam.OzVisibility.DeepHidden)
            {
                return false;
            }
            if (c is OzUser && c.Domain != "localhost")
            {
                return false;
            }
            return true;
        }
    }

    public class Page_Install_Applications : OzGPC_BlueInstallPage
    {
        protected override OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return new OzGPC_ApplicationList();
        }

        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Add user or application");
            Right.Footer.Content = new OzGPC_Label("Click install");
            OzGPC_ApplicationInstallList availableForInstallList = new OzGPC_ApplicationInstallList();
            availableForInstallList.RegisterTypeSelector(new OzTypeSelector_SMSApplications());
            return availableForInstallList;
        }
    }
}

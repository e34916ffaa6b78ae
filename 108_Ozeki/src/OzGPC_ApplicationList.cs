/*
 * Lists installed connections that count as SMS users or applications. filterConnection leaves out
 * the OzC_AnySMSUser type, two fixed local IDs, hidden entries and users outside localhost. The
 * same filter builds the listed items and the count that IndexB writes into the footer label.
 * CreateCustomFooter must have created that label before IndexB runs, or setting its text fails on
 * null.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// A listing of all installed users and applications.
    /// </summary>
    public class OzGPC_ApplicationList : OzGPC_ConnectionList
    {
        /// <summary>
        /// Footer label created by CreateCustomFooter; its text is rewritten on every IndexB call.
        /// </summary>
        private OzGPC_Label _countLabel;

        public override string AddPageName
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

        //only display items that derive from IOzSMSApplication, excluding OzC_AnySMSUser
        protected override List<OzC> CreateFilterConnectionList()
        {
            // Filters with filterConnection before Query, then sorts by nice type name and by name
            // within each type, so entries of one kind sit together.
            return
                OzConnectionManager.Instance
                   .Select()
                   .Where(c => filterConnection(c))
                   .Query()
                   .OrderBy(c => c.EntityDescription.NiceTypeName)
                   .ThenBy(c => c.Name).ToList();
        }

        protected override void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, "/fronticouser.svg");
            // Links to the AddPageName action, with a no-cache random string appended.
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(),"/add.svg");
        }

        protected override OzGPC CreateCustomFooter(int fileteredCount)
        {
            // fileteredCount is not used; the label starts empty and gets its text in IndexB.
            return _countLabel = new OzGPC_Label();
        }

        public override void IndexB(Http.OzHttpRequestParams requestParams)
        {
            // Counts again with the same filter instead of reusing the listed items, so the figure
            // reflects the connections at request time.
            var count =             
                OzConnectionManager.Instance
                   .Select()
                   .Where(c => filterConnection(c))
                   .Query()
                   .Count;
            // Only counts above one get the plural text; zero and one both use the singular, e.g.
            // 0 gives "0 user installed".
            if(count > 1)
            {
                _countLabel.Text = count.ToString() + " users/applications installed";
            }
            else
            {
                _countLabel.Text = count.ToString() + " user installed";
            }
            

            // The label text is set before the base handles the request.
            base.IndexB(requestParams);
        }

        /// <summary>
        /// Returns true only for connections that pass every check below; the first failing check
        /// rejects the connection.
        /// </summary>
        private bool filterConnection(OzC c)
        {
            //The list is only displaying SMS connections to the web service.
            if (typeof(IOzSMSApplication).IsAssignableFrom(c.GetType()) == false)
            {
                return false;
            }

            //Excluding the catch-all SMS user.
            if (typeof(OzC_AnySMSUser).IsAssignableFrom(c.GetType()) == true)
            {
                return false;
            }

            // The ID is lower-cased before comparing, so "Guest@Localhost" is excluded as well.
            if (c.ID.ToLowerInvariant() == "guest@localhost")
            {
                return false;
            }
            if (c.ID.ToLowerInvariant() == "chatclient@localhost")
            {
                return false;
            }

            if (c.GetVisiblity() == OzVisibility.Hidden)
            {
                return false;
            }

            //Only local users are listed.
            if (c is OzUser && c.Domain != "localhost")
            {
                return false;
            }

            return true;
        }
    }
}

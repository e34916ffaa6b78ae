/*
 * Shows a section title above an install list for the OzChatUserBase type, with 10px padding and
 * the list set to fill the remaining space. Before each render, IndexB calls Show on the list with
 * the same type, so the list is shown again for that type on every request.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ChatServer_ServiceInstall : OzGPC_List
    {
        private Type _installType;
        private OzGPC_InstallSolo _installList;

        public Page_ChatServer_ServiceInstall() : base()
        {
            setup();
             
            Add(createTitle());

            // The type is kept in a field because IndexB passes it to Show again on each request.
            _installType = (typeof(OzChatUserBase));
            _installList = new OzGPC_InstallSolo(_installType);
            Add(_installList, "100%", "100%");
        }

        #region Configuration

        private void setup()
        { 
            this.CSS.Box.Padding = "10px";
            this.CSSUpdate();
        }

        private OzGPC createTitle()
        {
            string title = "Install a chat service";
            string desc = "The following automated chat users, provide great ways to extend the functionality of your chat network. " +
                "They allow you to add value and to make you chat system smarter. For example you can connect your IT systems (such as SQL database servers, " +
                "HTTP applications) to the chat server to send and receive chat messages from business procedures automatically.";
            return new OzGPC_SectionTitle(title, desc);
        }
        #endregion Configuration

        #region Index

        public override void IndexB(OzHttpRequestParams r)
        {
            _installList.Show(_installType);
            base.IndexB(r);

        }

        #endregion Index
    }
}

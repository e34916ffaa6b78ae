/*
 * Lists the installed chat bot connections on a page, with a caption linking to the add-chat-bot
 * page and a footer that shows how many are installed. Both CreateFilterConnectionList and IndexB
 * select connections that are OzC_ChatBot but not OzC_Any. IndexB writes the count text into the
 * footer label that CreateCustomFooter created.
 */
using System.Collections.Generic;
using System.Linq;
using static Ozeki.CyneTraStrings;
namespace Ozeki
{
    public class OzGPC_ChatBotList : OzGPC_ConnectionList
    {
        private const string InstallConnectionLink = "Chat bots";
        private OzGPC_Label _countLabel;
        
    

        
        public OzGPC_ChatBotList() {
            // Calls the base Init directly, because the override below is empty and would skip the
            // base setup.
            base.Init();
        }

        protected override void Init() {
            
        }

        public override string AddPageName => InstallConnectionLink;
        protected override void InitCaption() {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, "OzIcon_social_media/038-chat.svg");
            // A random suffix is added to the link's query string, so each render gets a different
            // URL for the add page.
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + AddPageName + NoCacheRandomString(), "/addplus.svg");
        }

        

        
        public override string Title => InstallConnectionLink;
        public override string Icon => "OzIcon_social_media/038-chat.svg";
        protected override string AddDescription() {
            return "No chat bots are installed. To chat with a model, you need to install at least one chat bot. Click on the link bellow!";
        }
         

        public override string AddText => "Add new chat bot...";

        protected override OzGPC displayItem(OzManagedItem item) {
            return new OzGPC_ConnectionPreview(item as OzC, false);
        }

        protected override List<OzC> CreateFilterConnectionList() {
            // Connections are sorted by their type's display name and then by their own name.
            return OzConnectionManager.Instance.Select().Where((x) => x is OzC_ChatBot && !(x is OzC_Any)).Query().OrderBy(c => c.EntityDescription.NiceTypeName).ThenBy(c => c.Name).ToList();
        }

        protected override OzGPC CreateCustomFooter(int fileteredCount) {
            // The label is kept in a field so that IndexB can set its text later, so
            // CreateCustomFooter must run before IndexB.
            return _countLabel = new OzGPC_Label();
        }

        
        
        public override void IndexB(OzHttpRequestParams requestParams) {
            string connectionType = "chat bot";
            var count = OzConnectionManager.Instance.Select().Where((x) => x is OzC_ChatBot && !(x is OzC_Any)).Length;
            // For example, 0 gives "Please install a chat bot!", 1 gives "1 chat bot installed"
            // and 3 gives "3 chat bots installed".
            if (count == 0) { _countLabel.Text = $"Please install a {connectionType}!"; }
            else if (count > 1) {_countLabel.Text = $"{count.ToString()} {connectionType}s installed"; }
            else {_countLabel.Text = $"{count.ToString()} {connectionType} installed"; }
            
            // The footer text is set before the base call renders the page.
            base.IndexB(requestParams);
        }

        
        
    }
}

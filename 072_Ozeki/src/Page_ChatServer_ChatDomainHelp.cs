/*
 * Static help page about chat domains. A list holds two text labels around a diagram image, and
 * the list carries the ChatDomainHelp class.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_ChatServer_ChatDomainHelp : OzGPC_Container
    {
        /// <summary>
        /// Keeps every head element that the base returns and appends this page's stylesheet.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> hdList = base.HeadElements();
            hdList.Add(new OzHtmlHead_CSS("ChatDomainHelp.css"));
            return hdList;
        }

        public Page_ChatServer_ChatDomainHelp()
        {
            Content = CreateChatDomainHelp();
        }

        private OzGPC CreateChatDomainHelp()
        {
            OzGPC_List mainList = new OzGPC_List();
            mainList.AddClass("ChatDomainHelp");

            OzGPC_Label label = new OzGPC_Label("When your users log on to your chat network, they will use their username + your chat domain to identify themselves.");

            OzGPC_Image image = new OzGPC_Image("OzDomainHelp.svg");

            OzGPC_Label label2 = new OzGPC_Label("Chat domains are also used when participants from multiple organisations chat to each other. Users can add friends to their friend list from other domains (if the chat domain owner allows it).");

            // Items are added in this order: first label, image, second label.
            mainList.AddItems(label, image, label2);
            return mainList;
        }

    }
}

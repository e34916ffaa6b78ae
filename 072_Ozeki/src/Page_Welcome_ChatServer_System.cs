/*
 * Builds the chat server welcome page from a left part holding a welcome image and a right part
 * holding a separator and an introduction section. The introduction explains installing Ozeki on
 * devices, logging in, and sharing device sensors and actuators through text messages. The page
 * adds its own stylesheet to the head elements it inherits and tags itself with a CSS class.
 */
using OzDev.GUI.HTML51;
using OzDev.GUI.OzCSS;
using OzDev.GUI.OzGSM;
using OzDev.GUI.OzIcon;
using OzDev.IO;
using OzDev.Resources;
using OzShare.Client_Network;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_Welcome_ChatServer_System : Page_Welcome_Chat
    {

        public const string Ozeki_Windows_logo = "Windows_Logo_Download.svg";

        public const string Ozeki_Android_logo = "Android_Logo_Download.svg";

        public const string Ozeki_Apple_logo = "Apple_Logo_Download.svg";

        public const string Ozeki_Linux_logo = "Linux_Logo_Download.svg";

        public const string Ozeki_PI_logo = "Raspberry_Logo_Download.svg";

        public const string Ozeki_Arduino_logo = "Arduino_Logo_Download.svg";

        /// <summary>
        /// Keeps the base head elements in their order and appends the page stylesheet after them.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("PageWelcomeIMClient.css"));
            return elements;
        }

        public Page_Welcome_ChatServer_System() : base() {
            this.AddClass("PageWelcomeIMClient"); 
            // The left container is added before the right one.
            this.AddItems(CreateLeftContainer(), CreateRightContainer());
        }

        /// <summary>
        /// Horizontal, responsive list in which the separator comes first and the introduction
        /// section second.
        /// </summary>
        private OzGPC CreateRightContainer()
        {
            OzGPC_List container = new OzGPC_List();
            container.Orientation = OzListItemType.Horizontal;
            container.ItemDistance = "10px";
            container.IsResponsive = true;

            OzGPC_Container separator = CreateSeparator(OzOrientation.Horizontal);
            // The separator is sized "auto" by "100%".
            container.Add(separator, "auto", "100%");


            container.Add(AddDownloadLinks());

            return container;
        }

        /// <summary>
        /// Returns a list with a single section titled Introduction, with the explanatory label as
        /// its content.
        /// </summary>
        private OzGPC AddDownloadLinks()
        {
            OzGPC_List listAll = new OzGPC_List();
            listAll.ItemDistance = "5px";

            OzGPC_SectionTitle listAll_head = listAll.Add_Title("Introduction");

            // Line breaks are written as <BR> tags inside the text.
            OzGPC_Label list_download = new OzGPC_Label("When you create your own chat network, the first step is to install Ozeki on your devices.<BR>"
                +"<BR>After Ozeki is installed the users of every device can login with a username and password you provide, and can start to send and receive chat messages immediately."
                + "<BR>"
                + "<BR>Every device in your network can have various sensors and controllable actuators. For example mobile phones can have cameras, motion sensors, location sensors, temperature sensors, etc. The user of the device can decide to share these sensors in the network. "
                + "<BR>"
                + "<BR>If a sensor/actuator is shared other participants in the network can communicate with it using text messages. For example you can send 'read' to a temperature sensor shared by your friend, and it will reply with '25 Degrees Celsius'"
                + "<BR>"
                + "<BR>");

            // The label and the title are both fixed at 350px wide.
            list_download.CSS.Box.Width = "350px";
            list_download.CSS.Text.TextAlign = OzCSS.TextAlign.justify;
            list_download.CSS.Text.TextJustify = OzCSS.TextJustify.auto;
            list_download.CSSUpdate();

            // The label goes into the title's content, not into the list as a separate item.
            listAll_head.Content = list_download;
            listAll_head.CSS.Box.Width = "350px";
            listAll_head.CSSUpdate();
            return listAll;
        }

        /// <summary>
        /// For platform "Linux" this builds a hyperlink to href around a 32px by 32px icon and the
        /// label "Download Ozeki for Linux", with the panel node classes added.
        /// </summary>
        private OzGPC_Hyperlink GetPlatformLink(string platform, string icon, string href)
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Horizontal;
            content.ItemDistance = "10px";

            content.Add(new OzGPC_Image(icon), "32px", "32px");
            content.Add_Label("Download Ozeki for " + platform); 
            content.AddClass("IMPanelNodeContent");

            OzGPC_Hyperlink list_ozeki_for_windows = new OzGPC_Hyperlink(href, content);
            list_ozeki_for_windows.AddClass("IMClientPlatformLink PanelNode PanelNodeItem");
            return list_ozeki_for_windows;
        }






        private OzGPC CreateLeftContainer()
        {
            OzGPC_List container = new OzGPC_List();
            // In CSS, flex "1 1 auto" lets this list grow and shrink from its natural size.
            container.CSS.Box.Flex = "1 1 auto"; 
            container.CSSUpdate();

            OzGPC_Image image = new OzGPC_Image("Welcome_Chat.svg");
            image.AddClass("IMClientWelcomeImage"); 
            container.AddItems(new OzGPC[] { image});
             
            return container;
        }
    }
}

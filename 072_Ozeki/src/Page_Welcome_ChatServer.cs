/*
 * Welcome page for the chat server, built from three stacked sections. The top block holds a title
 * image, product name, slogan and a Get started button. A horizontal separator follows, then three
 * recommendation cards built from the image, title and text fields. A button click arrives through
 * the button's JS OnClick and is raised again as the public OnGetStartedBtnClick event, with this
 * page as sender. Dispose detaches that handler and disposes the button before the base disposal
 * runs.
 */
using System;

namespace Ozeki
{
    public class Page_Welcome_ChatServer : Page_Welcome_Chat
    {
        /// <summary>
        /// Kept as a field so Dispose can detach the click handler and dispose the button.
        /// </summary>
        private OzGPC_Button _getStartedButton;

        public event EventHandler OnGetStartedBtnClick;

        /// <summary>
        /// Image, title and text triples, one per recommendation card, read by
        /// CreateRecommendationList.
        /// </summary>
        private string welcomeimage = "two_users_96x128.svg";
        private string welcometitle = "Communicate with people";
        private string welcometext = "You can communicate with people, whether they are in the office or on the go. Your chat server will provide user authentication and connection setup services in your chat network.";
        private string performanceimage = "img_performance.svg";
        private string performancetitle = "Communicate with devices";
        private string performancetext = "Build a global network of devices and communicate with them over the Internet using text messages. Manage vehicles, buildings, smart machines or remote robots.";
        private string developerimage = "img_world.svg";
        private string developertitle = "Automate";
        private string developertext = "Use the Ozeki Application Programming Interface (API), to communicate automatically. With the API it is very easy to track user/device availability and to send and receive messages.";

        /// <summary>
        /// The base receives the chat server application instance, horizontal orientation and a
        /// zero item distance.
        /// </summary>
        public Page_Welcome_ChatServer() : base(OzAppChatServer.Instance, OzListItemType.Horizontal, "0")
        {
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSSUpdate();

            AddClass("Home");

            // Each section takes the full width with automatic height.
            Add(CreateTopWelcome(), "100%", "auto");
            Add(CreateSeparator(OzOrientation.Horizontal), "100%", "auto");
            Add(CreateRecommendationList(), "100%", "auto");
        }

        private OzGPC CreateTopWelcome()
        {
            OzGPC_List topWelcome = new OzGPC_List
            {
                ItemDistance = "10px",
            };
            topWelcome.AddClass("Welcome");

            // titleimage is not declared in this class. It is assigned here, before the title
            // image is created from it.
            titleimage = "OzAppIM_desktop.svg";
            OzGPC_Image imageTitle = new OzGPC_Image(titleimage);
            imageTitle.Class = "ImageTitle";

            OzGPC_Label labelProductTitle = new OzGPC_Label("Ozeki Chat Server");
            labelProductTitle.Class = "ProductTitle";

            OzGPC_Label slogenLabel = new OzGPC_Label(OzAppChatServer.Instance.Slogen)
            {
                FontSize = 20,
            };

            _getStartedButton = new OzGPC_Button("Get started");
            _getStartedButton.Class = "OzBlueControlButton OzControlButton GetStarted";
            // The OnClick script is initialised before the server-side handler is attached.
            _getStartedButton.JS.InitScript(OzScriptType.OnClick);
            _getStartedButton.JS.OnClick += GetStartedBtn_OnClick;

            topWelcome.Add(imageTitle);
            topWelcome.Add(labelProductTitle);
            topWelcome.Add(slogenLabel);
            topWelcome.Add(_getStartedButton);

            return topWelcome;
        }

        private void GetStartedBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Forwards the button click to OnGetStartedBtnClick subscribers, with this page as
            // sender.
            OnGetStartedBtnClick.Raise(this);
        }

        private OzGPC CreateRecommendationList()
        {
            OzGPC_List recommendations = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0",
                Class = "clearfix RecommendationList",
            };

            recommendations.Add(CreateRecommendation(welcomeimage, welcometitle, welcometext));
            recommendations.Add(CreateRecommendation(performanceimage, performancetitle, performancetext));
            recommendations.Add(CreateRecommendation(developerimage, developertitle, developertext));

            return recommendations;
        }

        /// <summary>
        /// Each card is a col-3 wrapper around a padded box holding the icon, a bold size 20 title
        /// and the text label.
        /// </summary>
        private OzGPC CreateRecommendation(string imgName, string title, string text)
        {
            OzGPC_List colBox = new OzGPC_List
            {
                ItemDistance = "0",
                Class = "col-3"
            };

            OzGPC_List mainBox = new OzGPC_List();
            // Appends to the class already set instead of replacing it.
            mainBox.Class += " Recommend";
            mainBox.CSS.Box.Padding = "1em";
            mainBox.CSSUpdate();

            OzGPC_Image iconImg = new OzGPC_Image(imgName)
            {
                Class = "HomeIcon",
            };

            OzGPC_Label titleLbl = new OzGPC_Label(title)
            {
                FontSize = 20,
                Bold = true,
            };

            OzGPC_Label textLbl = new OzGPC_Label(text)
            {
                Class = "RecommendText",
            };

            mainBox.Add(iconImg);
            mainBox.Add(titleLbl);
            mainBox.Add(textLbl);
            colBox.Add(mainBox);

            return colBox;
        }

        public override void Dispose()
        {
            // Checked before the lock and again inside it, so the disposal steps run once even
            // with concurrent callers.
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                disposeGetStartedButton();
                base.Dispose();
            }
        }

        private void disposeGetStartedButton()
        {
            if (_getStartedButton == null)
            {
                return;
            }

            // JS is checked for null before the handler is detached. The button is disposed either
            // way.
            if (_getStartedButton.JS != null)
            {
                _getStartedButton.JS.OnClick -= GetStartedBtn_OnClick;
            }
            _getStartedButton.Dispose();
            _getStartedButton = null;
        }
    }
}

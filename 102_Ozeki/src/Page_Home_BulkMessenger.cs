/*
 * Renders the bulk messenger home page as a vertical stack: a welcome block with a Get started
 * button, a separator, three feature recommendation columns, another separator and the block from
 * TakeMeToTheDashboard. Index is overridden so that, when the quick start settings choose the
 * QuickStart page, requests are redirected there instead of rendering this page.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.GUI;
using CyneTra;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_Home_BulkMessenger : Page_Welcome_Chat
    {
        /// <summary>
        /// Image, title and text triples, one per recommendation column, passed in that order to
        /// CreateRecommendation.
        /// </summary>
        string welcomeimage = "img_world.svg";
        string welcometitle = "Broadcast notifications to any destination";
        string welcometext = @"Ozeki Bulk Messenger lets you send prerecorded voice messages to multiple destinations in a single broadcast. 
            Destinations can be mobile phones, land line phones or desktop computers. You can also use Ozeki Bulk Messenger to 
            broadcast messages to destinations using Email, SMS or Mobile push notifications.";

        string performanceimage = "img_performance.svg";
        string performancetitle = "Reliable, fast, high performance";
        string performancetext = @"With Ozeki Bulk Messenger, you can send millions of notifications across the world. Ozeki Bulk Messenger uses common standards and is designed to handle high volume of traffic.";

        string developerimage = "img_email.svg";
        string developertitle = "Use any languague or platform";
        string developertext = @"You can use the Ozeki Bulk Messenger graphical user interface, or you can choose from a variety of programming languages or platforms to send notifications such as C#, Java, .NET, Node.js, PHP, Python, or Ruby.";


        /// <summary>
        /// The base receives the app instance, a vertical layout and zero item spacing; each
        /// section is then added at full width and automatic height in top-to-bottom order.
        /// </summary>
        public Page_Home_BulkMessenger() : base(FenreRaBulkMessenger.Instance, OzListItemType.Vertical, "0")
        {
            this.CSS.Box.Display = BoxDisplay.Block;
            this.CSSUpdate();

            this.AddClass("Home");

            this.Add(CreateTopWelcome(), "100%", "auto");
            this.Add(CreateSeparator(), "100%", "auto");
            this.Add(CreateRecommendationList(), "100%", "auto");
            this.Add(CreateSeparator(), "100%", "auto");
            this.Add(TakeMeToTheDashboard(), "100%", "auto");
        }


        /// <summary>
        /// Image, long name and subtitle come from fields of the base page; the Get started button
        /// is wrapped in a hyperlink to the app's ?a=QuickStart page in the same tab.
        /// </summary>
        OzGPC CreateTopWelcome()
        {
            OzGPC_List l = new OzGPC_List();
            l.ItemDistance = "25px";
            l.AddClass("Welcome");

            OzGPC_Image image = new OzGPC_Image(this.titleimage);
            image.Class = "ImageTitle";
            OzGPC_Label title = new OzGPC_Label(this.productlongname);
            title.Class = "ProductTitle";
            OzGPC_Label subtitle = new OzGPC_Label(this.productsubtitle);
            subtitle.FontSize = 20;

            OzGPC_Button button = new OzGPC_Button("Get started");
            button.Class = "OzBlueControlButton OzControlButton GetStarted";

            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink("/" + OzHttpUtility.UrlEncode(FenreRaBulkMessenger.Instance.AppName) + "/?a=QuickStart", button, OzTargetPage._self);

            l.Add<OzGPC_Image>(image);
            l.Add<OzGPC_Label>(title);
            l.Add<OzGPC_Label>(subtitle);
            l.Add<OzGPC_Hyperlink>(hyperlink);

            return l;
        }

        OzGPC CreateSeparator()
        {
            // A blank-style 1px rule with zero margin, used as the divider between sections.
            OzGPC_HR hr = new OzGPC_HR("100%", "1px");
            hr.Style = HRStyle.Blank;
            
            hr.CSS.Box.Margin = "0";
            
            hr.CSSUpdate();

            return hr; 
        }



        OzGPC CreateRecommendationList()
        {
            //Recommendations
            OzGPC_List l_recommend = new OzGPC_List();
            l_recommend.Orientation = OzListItemType.Horizontal;
            l_recommend.ItemDistance = "0";
            l_recommend.CSS.Box.PaddingBottom = "20px";
            l_recommend.Class = "clearfix";
            l_recommend.CSSUpdate();

            l_recommend.Add(CreateRecommendation(welcomeimage, welcometitle, welcometext));
            l_recommend.Add(CreateRecommendation(performanceimage, performancetitle, performancetext));
            l_recommend.Add(CreateRecommendation(developerimage, developertitle, developertext));

            return l_recommend;
        }

        /// <summary>
        /// Each recommendation is an inner padded list holding an image, a bold size-20 title and
        /// the text, wrapped in an outer list with class col-3; the three calls fill one horizontal
        /// row.
        /// </summary>
        OzGPC CreateRecommendation(string imgName, string title, string text)
        {

            OzGPC_List col_recommend = new OzGPC_List();
            col_recommend.ItemDistance = "0";
            col_recommend.Class = "col-3";

            OzGPC_List l_recommend = new OzGPC_List();
            l_recommend.Class += " Recommend";
            l_recommend.CSS.Box.Padding = "1em";
            l_recommend.CSSUpdate();


            OzGPC_Image image = new OzGPC_Image(imgName);
            image.Class = "HomeIcon";

            OzGPC_Label recommend_title = new OzGPC_Label(title);
            recommend_title.FontSize = 20;
            recommend_title.Bold = true;

            OzGPC_Label recommend_text = new OzGPC_Label(text);
            recommend_text.Class = "RecommendText";

            l_recommend.Add(image);
            l_recommend.Add(recommend_title);
            l_recommend.Add(recommend_text);

            col_recommend.Add(l_recommend);

            return col_recommend;
        }
        
        /// <summary>
        /// Redirects to the quick start page if it is configured as the page to display
        /// </summary>
        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            // First throws when the config manager holds no OzConf_QuickStartSettings, so such an
            // entry must exist; the as-cast then gives it its typed form.
            var configdata = OzBulkMessengerConfigManager.Instance.Select().Where(x => x is OzConf_QuickStartSettings).First()
                            as OzConf_QuickStartSettings;
            // Redirects only when settings exist, AppName is set and DisplayPage is QuickStart;
            // the target uses the running app's name, while the configured AppName is only checked
            // for null.
            if (configdata != null && configdata.AppName != null && configdata.DisplayPage == OzPageType.QuickStart)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Debug,
                    $"Redirecting Bulk messenger app to quick start page.");
                r.Context.Response.Redirect("/" + OzHttpUtility.UrlEncode(FenreRaBulkMessenger.Instance.AppName) + "/?a=QuickStart");
                // No page is built once the redirect is set on the response.
                return null;
            }
            // Any other configuration renders the normal home page through the base class.
            return base.Index(r);
        }
    }
}

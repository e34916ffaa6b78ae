/*
 * Help panel with a title bar and an iframe that shows the given URL. It adds its own stylesheet
 * and script to the page head, and the one-argument constructor titles it Help.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ozeki
{
    public class OzGPC_Grid_HelpBox : OzGPC_List
    {
        public OzGPC_IFrame IFrame;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("GridHelpBox.css"));
            result.Add(new OzHtmlHead_Script("GridHelpBox.js"));
            return result;
        }

        public OzGPC_Grid_HelpBox(string url)
            : this("Help", url)
        {
        }

        public OzGPC_Grid_HelpBox(string title, string url)
        {
            ItemDistance = "0";
            this.AddItems(CreateTitleBar(title), CreateContent(url));
            AddClass("GridHelpBox");
        }

        private OzGPC CreateTitleBar(string title)
        {
            OzGPC_List titleBar = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0"
            };
            titleBar.AddClass("GridHelpTitle");

            OzGPC_Label titleLabel = new OzGPC_Label(title);
            OzGPC_Label closeButton = new OzGPC_Label("×");
            closeButton.AddClass("GridHelpClose");
            closeButton.JS.Script.InitScript(OzScriptType.OnClick);
            // The × label hides the whole box on the client through jQuery, using this list's ID,
            // without a server request.
            closeButton.JS.Script.OnClick.Function = new OzJSFunction("$('#" + ID + "').hide();");

            titleBar.AddItems(titleLabel, closeButton);

            return titleBar;
        }

        private OzGPC CreateContent(string url)
        {
            IFrame = new OzGPC_IFrame(url);
            IFrame.AddClass("GridHelpContent");

            // When the iframe loads, it calls GridHelpOnLoad with the box's ID and the iframe's
            // ID.
            IFrame.OnLoad = "GridHelpOnLoad('" + ID + "','" + IFrame.ID + "');";

            return IFrame;
        }
    }
}

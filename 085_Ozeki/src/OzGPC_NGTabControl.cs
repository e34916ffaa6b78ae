/*
 * Builds a header strip with a logo and two tab buttons, Management and Messages, each wrapped in
 * a hyperlink. The constructor assembles the fixed layout once. IndexB runs for each request: it
 * gives the Messages link its address and click handler, and sets the load call that receives both
 * button IDs. Dispose releases the controls held in fields, guarded by SYNC.
 */
using System.Collections.Generic;
using Ozeki.Base;

namespace Ozeki
{
    public class OzGPC_NGTabControl : OzGPC_List
    {
        private OzGPC_Hyperlink                 _wrapperLink;
        private OzGPC_List                      _buttonWrapper;
        private OzGPC_List                      _managementButton;
        private OzGPC_List                      _messagesButton;

        /// <summary>
        /// Appends this control's stylesheet and script to the head entries from the base list
        /// rather than replacing them.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("NGTabControl.css"));
            head.Add(new OzHtmlHead_Script("NGTabControl.js"));
            return head;
        }

        public OzGPC_NGTabControl()
        {
            AddClass("ngTabRightContainer");
            HideIfScreenSmall = true;

            OzGPC_List wrapper = new OzGPC_List();
            wrapper.Orientation = OzListItemType.Horizontal;
            wrapper.CSS.Box.PaddingBottom = "6px";
            wrapper.CSSUpdate();

            OzGPC_Image logo = new OzGPC_Image("OZEKI_App_image.svg");
            logo.CSS.Box.MaxHeight = "50px";
            logo.CSS.Box.MarginLeft = "50px";
            logo.CSSUpdate();

            OzGPC_List tabItems = new OzGPC_List();
            tabItems.Orientation = OzListItemType.Horizontal;
            tabItems.AddClass("tabMenuContainer");

            _managementButton = new OzGPC_List();
            _managementButton.AddClass("tabControlDesign");
            _managementButton.CSS.Box.Height = "33px";
            _managementButton.CSSUpdate();

            _messagesButton = new OzGPC_List();
            _messagesButton.AddClass("tabControlDesign");
            _messagesButton.CSS.Box.MarginLeft = "0";
            _messagesButton.CSS.Box.Height = "29px";
            _messagesButton.CSSUpdate();

            // The Management button's wrapper stays local, while the Messages button's wrapper is
            // kept in a field so Dispose can reach it.
            OzGPC_List buttonWrapper = new OzGPC_List();
            buttonWrapper.AddClass("buttonWrapper");
            buttonWrapper.Add(_managementButton);

            _buttonWrapper = new OzGPC_List();
            _buttonWrapper.Class = "buttonWrapper";
            _buttonWrapper.Add(_messagesButton);

            _managementButton.Add(new OzGPC_Label("Management"));
            _messagesButton.Add(new OzGPC_Label("Messages"));

            wrapper.Add(logo);

            // The Management link's target never changes, so its Href and click handler are set
            // once here, with the click handler quoting that Href.
            OzGPC_Hyperlink link = new OzGPC_Hyperlink("?a=Home", buttonWrapper, OzTargetPage._self);
            link.CSS.Color.Color = OzColor.Black;
            link.CSS.Box.MarginLeft = "0";
            link.CSSUpdate();
            link.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + link.Href + "');";

            // The Messages link is created without an address; IndexB fills in Href and the click
            // handler on every request.
            _wrapperLink = new OzGPC_Hyperlink();
            _wrapperLink.Content = _buttonWrapper;
            _wrapperLink.CSS.Color.Color = OzColor.Black;
            _wrapperLink.CSS.Box.MarginLeft = "0";
            _wrapperLink.CSSUpdate();

            tabItems.Add(link);
            tabItems.Add(_wrapperLink);

            Add(wrapper);
            Add(tabItems);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string userID = r.Session.UserID;

            string url = "?a=connection_details";
            // Href is the base URL plus the string from NoCacheRandomString; the click handler on
            // the next line is built afterwards so it quotes this final Href.
            _wrapperLink.Href = url + CyneTraStrings.NoCacheRandomString();
            _wrapperLink.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + _wrapperLink.Href + "');";
            // OnLoad gets both button IDs and the bare URL, without the suffix that was appended
            // to Href.
            OnLoad = "initButtonColor('" + _managementButton.ID + "','" + _messagesButton.ID + "', '" + url + "');";
            // Base rendering runs last so it sees the Href, click handler and OnLoad values set
            // above.
            base.IndexB(r);
        }


        public override void Dispose()
        {
            // IsDisposed is checked both before and inside the lock, so a caller that waited on
            // SYNC returns without disposing anything a second time.
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                // Each field is disposed and then set to null, so a repeated pass skips it instead
                // of disposing it again.
                if (_wrapperLink != null)
                {
                    _wrapperLink.Dispose();
                    _wrapperLink = null;
                }

                if (_buttonWrapper != null)
                {
                    _buttonWrapper.Dispose();
                    _buttonWrapper = null;
                }

                if (_managementButton != null)
                {
                    _managementButton.Dispose();
                    _managementButton = null;
                }

                if (_messagesButton != null)
                {
                    _messagesButton.Dispose();
                    _messagesButton = null;
                }

                base.Dispose();
            }
        }
    }
}

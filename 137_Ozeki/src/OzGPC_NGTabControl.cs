/*
 * Tab header shown on larger screens: an image row above two hyperlinked tab buttons, "Management"
 * and "Messages". The constructor builds the fixed structure and the Management link. IndexB sets
 * the Messages link's target on every request and wires the page's onload script to the two button
 * IDs. The CSS and script files added in HeadElements supply the ngTabRightContainer styles and
 * the ifIsNotRedirect and initButtonColor functions.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_NGTabControl : OzGPC_List
    {
        /// <summary>
        /// The Messages link and the parts kept as fields, so IndexB can reach them and Dispose can
        /// release them.
        /// </summary>
        private OzGPC_Hyperlink _wrapperLink2;
        private OzGPC_List _buttonWrapper2;
        private OzGPC_List _managementButton;
        private OzGPC_List _messagesButton;

        /// <summary>
        /// Adds the stylesheet and script this control's classes and handlers depend on.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> l = base.HeadElements();
            l.Add(new OzHtmlHead_CSS("NGTabControl.css"));
            l.Add(new OzHtmlHead_Script("NGTabControl.js"));
            return l;
        }

        public OzGPC_NGTabControl() : base()
        {
            AddClass("ngTabRightContainer");
            HideIfScreenSmall = true;

            OzGPC_List logOzeki = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            logOzeki.CSS.Box.PaddingBottom = "6px";
            logOzeki.CSSUpdate();
            OzGPC_Image imageOzekiIcon = new OzGPC_Image("OZEKI_App_image.svg");
            imageOzekiIcon.CSS.Box.MaxHeight = "50px";
            imageOzekiIcon.CSS.Box.MarginLeft = "50px";
            imageOzekiIcon.CSSUpdate();

            OzGPC_List tabMenuContainer = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            tabMenuContainer.AddClass("tabMenuContainer");

            _managementButton = new OzGPC_List();
            _managementButton.AddClass("tabControlDesign");
            // The two buttons get different heights (33px and 29px).
            _managementButton.CSS.Box.Height = "33px";
            _managementButton.CSSUpdate();
            _messagesButton = new OzGPC_List();
            _messagesButton.AddClass("tabControlDesign");
            _messagesButton.CSS.Box.MarginLeft = "0";
            _messagesButton.CSS.Box.Height = "29px";
            _messagesButton.CSSUpdate();

            OzGPC_List buttonWrapper1 = new OzGPC_List();
            buttonWrapper1.AddClass("buttonWrapper");
            buttonWrapper1.Add< OzGPC_List>(_managementButton);

            _buttonWrapper2 = new OzGPC_List();
            _buttonWrapper2.Class = "buttonWrapper";
            _buttonWrapper2.Add<OzGPC_List>(_messagesButton);

            _managementButton.Add(new OzGPC_Label("Management"));
            _messagesButton.Add(new OzGPC_Label("Messages"));

            logOzeki.Add(imageOzekiIcon);
           
            // This link's address gets its no-cache suffix only once, at construction, so it stays
            // the same across requests.
            OzGPC_Hyperlink linkManagement = new OzGPC_Hyperlink(OzAppModbusGw.Instance.HomeURL + CyneTraStrings.NoCacheRandomString(),buttonWrapper1);
            linkManagement.CSS.Color.Color = OzColor.Black;
            linkManagement.CSS.Box.MarginLeft = "0";
            linkManagement.CSSUpdate();
            // The click handler receives the link's own href, so the href must be set before this
            // line.
            linkManagement.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + linkManagement.Href + "');";

            _wrapperLink2 = new OzGPC_Hyperlink();
            _wrapperLink2.Content = _buttonWrapper2;
            _wrapperLink2.CSS.Color.Color = OzColor.Black;
            _wrapperLink2.CSS.Box.MarginLeft = "0";
            _wrapperLink2.CSSUpdate();
            tabMenuContainer.Add(linkManagement);
            tabMenuContainer.Add(_wrapperLink2);

            Add(logOzeki);
            Add(tabMenuContainer);
        }

        /// <summary>
        /// Runs on every request before the base list renders.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            int userId = r.Session.UserID;
            string sms = "?a=connection_details";
            // A fresh no-cache suffix is added on every request. For example, the href becomes
            // "?a=connection_details" followed by the new random string.
            _wrapperLink2.Href = sms + CyneTraStrings.NoCacheRandomString();
            // The handler is rebuilt here because the href it embeds changes with each request.
            _wrapperLink2.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + _wrapperLink2.Href + "');";
            // initButtonColor receives the query without the random suffix, along with both button
            // IDs.
            OnLoad = "initButtonColor('" + _managementButton.ID + "','" + _messagesButton.ID + "', '" + sms + "');";

            base.IndexB(r);
        }

        /// <summary>
        /// Double-checked disposal under SYNC. Each field is nulled after disposing, so a second
        /// call finds nothing left to release.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (_wrapperLink2 != null)
                {
                    _wrapperLink2.Dispose();
                    _wrapperLink2 = null;
                }
                if (_buttonWrapper2 != null)
                {
                    _buttonWrapper2.Dispose();
                    _buttonWrapper2 = null;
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

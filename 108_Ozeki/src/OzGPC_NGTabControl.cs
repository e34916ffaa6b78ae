/*
 * Builds a vertical side panel with an application image on top and two link-wrapped tab buttons,
 * Management and Messages, below it. The constructor builds the whole control tree once. IndexB
 * runs per request: it gives the second link a fresh href and click script, and sets an OnLoad
 * call that receives both button IDs. Dispose releases the four parts kept in fields.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_NGTabControl : OzGPC_List
    {
        #region Fields

        /// <summary>
        /// Kept as a field because IndexB replaces its Href and click script on every call, while
        /// the first link's stay as set in the constructor.
        /// </summary>
        private OzGPC_Hyperlink _wrapperLink2;

        /// <summary>
        /// Held only so Dispose can release it; it wraps the Messages button inside the second
        /// link.
        /// </summary>
        private OzGPC_List _buttonWrapper2;

        /// <summary>
        /// Both button fields are kept so that IndexB can pass their IDs to the OnLoad script.
        /// </summary>
        private OzGPC_List _managementButton;

        private OzGPC_List _messagesButton;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Keeps the base head elements first and appends this control's own stylesheet and script.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("NGTabControl.css"));
            elements.Add(new OzHtmlHead_Script("NGTabControl.js"));
            return elements;
        }

        #endregion

        #region Constructor

        public OzGPC_NGTabControl( OzApp app )
        {
            AddClass("ngTabRightContainer");
            HideIfScreenSmall = true;



            OzGPC_List welcomeFullContainer = new OzGPC_List();
            welcomeFullContainer.Orientation = OzListItemType.Vertical;
            welcomeFullContainer.CSS.Box.PaddingBottom = "6px";
            welcomeFullContainer.CSSUpdate();

            OzGPC_AppToolbarImage img = new OzGPC_AppToolbarImage( app );
            img.MaxHeight = "50px";
            img.MarginTop = "0px";
            img.CSS.Box.MarginLeft = "50px";
            img.CSSUpdate();
            
            OzGPC_List ngContainer = new OzGPC_List();
            ngContainer.Orientation = OzListItemType.Vertical;
            ngContainer.AddClass("tabMenuContainer");


            // Both buttons share the tabControlDesign class but differ in height, 33px versus
            // 29px, and only the Messages button gets a zero left margin.
            _managementButton = new OzGPC_List();
            _managementButton.AddClass("tabControlDesign");
            _managementButton.CSS.Box.Height = "33px";
            _managementButton.CSSUpdate();

            _messagesButton = new OzGPC_List();
            _messagesButton.AddClass("tabControlDesign");
            _messagesButton.CSS.Box.MarginLeft = "0";
            _messagesButton.CSS.Box.Height = "29px";
            _messagesButton.CSSUpdate();
            
            OzGPC_List managementButtonWrapper = new OzGPC_List();
            managementButtonWrapper.AddClass("buttonWrapper");
            managementButtonWrapper.Add(_managementButton);
            
            _buttonWrapper2 = new OzGPC_List();
            _buttonWrapper2.Class = "buttonWrapper";
            _buttonWrapper2.Add(_messagesButton);

            _managementButton.Add(new OzGPC_Label("Management"));
            _messagesButton.Add(new OzGPC_Label("Messages"));

            welcomeFullContainer.Add(img);
            
            // The NoCacheRandomString suffix is taken once here, so this link's href stays the
            // same for the life of the control.
            OzGPC_Hyperlink wrapperLink = new OzGPC_Hyperlink(OzAppSMSGw.Instance.HomeURL + CyneTraStrings.NoCacheRandomString(), managementButtonWrapper, OzTargetPage.BlankBackNoFrame);
            wrapperLink.CSS.Color.Color = OzColor.Black;
            wrapperLink.CSS.Box.MarginLeft = "0";
            wrapperLink.CSSUpdate();
            // Built after the link exists, so the script embeds the full Href with its suffix.
            wrapperLink.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + wrapperLink.Href + "');";

            _wrapperLink2 = new OzGPC_Hyperlink();
            _wrapperLink2.Content = _buttonWrapper2;
            _wrapperLink2.CSS.Color.Color = OzColor.Black;
            _wrapperLink2.CSS.Box.MarginLeft = "0";
            _wrapperLink2.CSSUpdate();

            ngContainer.Add(wrapperLink);
            ngContainer.Add(_wrapperLink2);

            Add(welcomeFullContainer);
            Add(ngContainer);
        }

        #endregion

        #region Methods
        public override void IndexB( OzHttpRequestParams r )
        {
            _ = r.Session.UserID;

            string url = "?a=connection_details";
            // The OnClick script below reads Href, so this assignment must come first; in the
            // other order the script would carry the previous value.
            _wrapperLink2.Href = url + CyneTraStrings.NoCacheRandomString();
            _wrapperLink2.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + _wrapperLink2.Href + "');";
            // OnLoad gets the plain url without the suffix, while the link gets the suffixed one,
            // for example "?a=connection_details" followed by the suffix.
            OnLoad = "initButtonColor('" + _managementButton.ID + "','" + _messagesButton.ID + "', '" + url + "');";

            base.IndexB( r );
        }

        #endregion
        #region Disposable
        public override void Dispose()
        {
            // IsDisposed is checked before the SYNC lock and again inside it, so two concurrent
            // callers cannot both release the fields.
            if( IsDisposed ) return;
            lock( SYNC )
            {
                if( IsDisposed ) return;

                // Each field is disposed and then set to null, so it is released at most once.
                if( _wrapperLink2 != null )
                {
                    _wrapperLink2.Dispose();
                    _wrapperLink2 = null;
                }
                
                if( _buttonWrapper2 != null )
                {
                    _buttonWrapper2.Dispose();
                    _buttonWrapper2 = null;
                }
                
                if( _managementButton != null )
                {
                    _managementButton.Dispose();
                    _managementButton = null;
                }
                
                if( _messagesButton != null )
                {
                    _messagesButton.Dispose();
                    _messagesButton = null;
                }

                base.Dispose();
            }
        }
        #endregion
    }
}

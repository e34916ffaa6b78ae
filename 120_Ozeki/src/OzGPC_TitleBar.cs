/*
 * Builds a horizontal title bar. On the left is a logo and brand name linking to "/", plus an
 * optional title label. On the right are a connection LED, a user name and a domain for the
 * signed-in user. The constructor builds all controls, but user details are filled in only when
 * IndexB runs for a request. IndexB looks the session's user up in OzConnectionManager and
 * subscribes to the session's property changes, so later changes re-run the lookup and push label
 * updates at once. The current user and session are cached in fields, and Dispose releases the
 * child controls and detaches the session handler.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_TitleBar : OzGPC_List
    {
        const string bluetitlebar_left_css = "bluetitlebar_left";
        const string bluetitlebar_right_css = "bluetitlebar_right";
        const string bluetitlebar_logout_css = "bluetitlebar_logout";
        const string bluetitlebar_logo_css = "bluetitlebar_logo";
        const string bluetitlebar_logouthyperlink_css = "bluetitlebar_logouthyperlink";
        const string bluetitlebar_userinfo_css = "bluetitlebar_userinfo";
        const string bluetitlebar_availabilityimage_css = "bluetitlebar_availabilityimage";
        const string bluetitlebar_user_css = "bluetitlebar_username";
        const string bluetitlebar_domain_css = "bluetitlebar_domain";

        public OzApp App;
        protected OzGPC_List LeftContent;
        /// <summary>
        /// Static, so every title bar shares it. When it is set, each bar creates its own instance
        /// with Activator.CreateInstance.
        /// </summary>
        public static Type TitleLabel;
        protected OzGPC_Container _labelContainer;
        OzGPC_List _userDetailsList;
        OzGPC_ConnectionStatusIndicationLed _availabilityImage;
        OzGPC_Label _usernameLabel;
        OzGPC_Label _domainLabel;
        /// <summary>
        /// The user currently shown. Comparing its ID with the session's user ID lets repeated
        /// requests for the same user skip the lookup.
        /// </summary>
        OzC _user;
        OzHttpSession _mySession;
        /// <summary>
        /// The session whose OnPropertyChanged is subscribed. It is kept so the handler can be
        /// detached on a session switch or in Dispose.
        /// </summary>
        OzHttpSession _session;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> c = base.HeadElements();
            c.Add(new OzHtmlHead_CSS("TitleBar.css"));
            return c;
        }

        public OzGPC_TitleBar(OzApp app, OzListItemType listItemType = OzListItemType.Horizontal, string listItemDistance = "0")
        {
            App = app;
            Orientation = listItemType;
            ItemDistance = listItemDistance;
            InitContent();
        }

        /// <summary>
        /// Virtual, and called from the constructor, so an override runs before any constructor
        /// body of a derived class.
        /// </summary>
        protected virtual void InitContent()
        {
            AddClass("BlueTitlebar");
            Add(createLeftContent());
            Add(CreateUsernameLabel());
        }

        protected OzGPC createLeftContent()
        {
            LeftContent = new OzGPC_List() { Orientation = OzListItemType.Horizontal , ItemDistance = "5px" };
            LeftContent.AddClass(bluetitlebar_left_css);
            LeftContent.CSS.Box.AlignItems = BoxAlignItems.Center;
            LeftContent.CSS.Box.JustifyContent = BoxJustifyContent.Flex_Start;
            LeftContent.CSSUpdate();
            addHomeLink(LeftContent);
            _labelContainer = new OzGPC_Container();
            // The whole title label container hides on small screens, just as the brand name does.
            _labelContainer.HideIfScreenSmall = true;
            LeftContent.Add(_labelContainer);
            createTitleLabel();
            return LeftContent;
        }

        private void addHomeLink(OzGPC_List leftContent)
        {
            OzGPC_Image logo = new OzGPC_Image(Labeling.CubeLogo2D);
            logo.Class = bluetitlebar_logo_css;

            var homeLink = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "4px" };
            homeLink.CSS.Box.AlignItems = BoxAlignItems.Center;
            homeLink.CSSUpdate();
            homeLink.Add(logo);            
            var brandName = new OzGPC_Label(Labeling.BrandName);
            brandName.AddClass(bluetitlebar_left_css);
            brandName.HideIfScreenSmall = true;
            homeLink.Add(brandName);
            // The logo and brand name are wrapped in a single link to the site root that opens in
            // the same tab.
            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink("/", homeLink, OzTargetPage._self);  
            leftContent.Add(hyperlink);
        }

        /// <summary>
        /// User details are refreshed before the base renders, so this request's output shows the
        /// current user.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            IndexB_UpdateUserInformation(r);
            base.IndexB(r);
        }

        protected void createTitleLabel()
        {
            // With no TitleLabel type set, the container stays empty.
            if (TitleLabel == null) { return; }
            try
            {
                // The type needs a parameterless constructor. If creation throws, or the type is
                // not an OzGPC, the container is left empty.
                var label = Activator.CreateInstance(TitleLabel) as OzGPC;
                if (label == null) { return; }
                _labelContainer.Content = label;
            }
            catch { }
        }

        protected OzGPC CreateUsernameLabel()
        {
            createUserDetailsList();
            var contentSpan = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "auto"};
            contentSpan.AddClass(bluetitlebar_right_css);
            contentSpan.Add(_userDetailsList);
            return contentSpan;
        }

        

        /// <summary>
        /// Children are added in display order: LED, user name, then domain. The 5px left padding
        /// on the name separates it from the LED.
        /// </summary>
        private void createUserDetailsList()
        {
            _userDetailsList = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0px" };
            _userDetailsList.AddClass(bluetitlebar_userinfo_css);
            createAvailabilityImage();
            createUserNameLabel();
            createDomainLabel();
        }

        private void createUserNameLabel()
        {
            _usernameLabel = new OzGPC_Label();
            _usernameLabel.AddClass(bluetitlebar_user_css);
            _usernameLabel.CSS.Box.PaddingLeft = "5px";
            _usernameLabel.CSSUpdate();
            _userDetailsList.Add(_usernameLabel);
        }

        private void createDomainLabel()
        {
            _domainLabel = new OzGPC_Label();
            _domainLabel.AddClass(bluetitlebar_domain_css);
            _userDetailsList.Add(_domainLabel);
        }

        private void createAvailabilityImage()
        {
            // The LED starts as disconnected until refreshUserDetails passes it the user.
            _availabilityImage = new OzGPC_ConnectionStatusIndicationLed(OzConnectionState.Disconnected);
            _availabilityImage.AddClass(bluetitlebar_availabilityimage_css);
            _userDetailsList.Add(_availabilityImage);
        }

        private void IndexB_UpdateUserInformation(OzHttpRequestParams r)
        {
            _mySession = r.Session;
            checkAndUpdateUserDetails(r.Session.UserID, r.ForceRefresh);
            subscribeForSessionPropertyChanged(r.Session);
        }

        private void checkAndUpdateUserDetails(string userID, bool forceRefresh)
        {
            // Nothing is done when the same user is already shown. As a result, a session change
            // that keeps the same UserID updates nothing.
            if (_user != null && _user.ID == userID) { return; }
            _user = OzConnectionManager.Instance[userID];
            // An unknown ID leaves _user null and writes an error text into the name label. The
            // domain label and LED keep their previous state.
            if (_user == null)
            {
                if (_usernameLabel != null && !_usernameLabel.IsDisposed)
                {
                    _usernameLabel.Text = "Could not find user for title " + userID;
                }
                return;

            }
            refreshUserDetails(forceRefresh);
        }

        void refreshUserDetails(bool forceRefresh)
        {
            refreshUserNameLabel(forceRefresh);
            refreshDomainLabel(forceRefresh);
            _availabilityImage.SetConnection(_user, forceRefresh);
        }

        /// <summary>
        /// The label is updated only when its text actually changes. It is pushed to the client
        /// immediately only when refreshNow is set; otherwise it waits for the next render.
        /// </summary>
        void refreshUserNameLabel(bool refreshNow)
        {
            if (_usernameLabel.IsDisposed) { return; }
            string s = getUsernameLabel();
            if (_usernameLabel.Text == s) { return; }
            _usernameLabel.Text = s;
            if (refreshNow)
            {
                _usernameLabel.Refresh();
            }
        }

        void refreshDomainLabel(bool refreshNow)
        {
            if (_domainLabel.IsDisposed) { return; }
            string s = getDomainLabel();
            if (_domainLabel.Text == s) { return; }
            _domainLabel.Text = s;
            if (refreshNow)
            {
                _domainLabel.Refresh();
            }
        }

        /// <summary>
        /// A non-empty FullName on an OzUser wins. Otherwise, Name is cut before "[at]". For
        /// example, "ab[at]host.example" has atPos 2 and yields "ab". A name where "[at]" starts at
        /// index 0 or 1 is kept whole.
        /// </summary>
        string getUsernameLabel()
        {
            OzUser usr = _user as OzUser;
            if (usr != null && !string.IsNullOrEmpty(usr.FullName))
            {
                return usr.FullName;
            }
            string name = _user.Name;
            var atPos = name.IndexOf("[at]");
            if (atPos > 1)
            {
                name = name.Substring(0, atPos);
            }
            return name;
        }

        string getDomainLabel()
        {
            OzUser usr = _user as OzUser;
            if (usr != null && !string.IsNullOrEmpty(usr.FullName)) { return ""; }
            string domain = _user.Domain;
            string username = _user.Name;
            var atPos = username.IndexOf("[at]");
            if (atPos > 1)
            {
                domain = username.Substring(atPos + 4);
            }
            if (domain == "localhost") { return ""; }
            return "@" + domain;
        }

        void subscribeForSessionPropertyChanged(OzHttpSession Session)
        {
            // Subscribing again to the same session is skipped, so the handler is attached at most
            // once per session. On a session switch, the old session's handler is detached first.
            if (_session == Session) { return; }
            if (_session != null)
            {
                _session.OnPropertyChanged -= _session_OnPropertyChanged;
            }
            _session = Session;
            _session.OnPropertyChanged += _session_OnPropertyChanged;
        }

        /// <summary>
        /// The sender is cast to OzHttpSession, and the label changes are pushed at once because
        /// the change does not arrive as part of a page render.
        /// </summary>
        void _session_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            OzHttpSession se = (OzHttpSession)sender;
            checkAndUpdateUserDetails(se.UserID, true);
        }

        public override void Dispose()
        {
            // Double-checked under SYNC, so concurrent calls release the parts only once.
            if (IsDisposed) { return; }

            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (_domainLabel != null)
                {
                    _domainLabel.Dispose();
                    _domainLabel = null;
                }
                if (_usernameLabel != null)
                {
                    _usernameLabel.Dispose();
                    _usernameLabel = null;
                }
                if (_availabilityImage != null)
                {
                    _availabilityImage.Dispose();
                    _availabilityImage = null;
                }
                if (_userDetailsList != null)
                {
                    _userDetailsList.Dispose();
                    _userDetailsList = null;
                }
                if (_session != null)
                {
                    // The handler is detached so the session no longer calls into this disposed
                    // bar. The field keeps its reference.
                    _session.OnPropertyChanged -= _session_OnPropertyChanged;
                }
                base.Dispose();
            }
        }
    }
}

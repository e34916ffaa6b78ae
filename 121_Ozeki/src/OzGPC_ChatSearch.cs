/*
 * Renders a friend-search panel: a query box with a search button, a hidden "Searching..."
 * indicator, a result area and, optionally, a title, examples and a footer with a back button. A
 * search starts from a client action or from Search(). It sends the query through the logged-in
 * friend's chat account and starts a 15-second timer. The account's search-response event then
 * fills the shared result list, or the timer shows a no-results message. Responses for any query
 * but the latest are ignored; the current user is removed, results are sorted by connection ID and
 * capped at 100, and each is marked if already a friend. On each page load the user is resolved
 * from the session, and the search-response subscription moves to that user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    /// <summary>
    /// Lets a chat user search for other users and lists the results,
    /// marking those that are already friends of the user.
    /// </summary>
    public class OzGPC_ChatSearch : OzGPC_List
    {
        /// <summary>
        /// Name of the search box query string. Search requests are only handled when they carry this name.
        /// </summary>
        private const string QUERY_STRING_NAME = "friendquery";

        private const string LOADING_IMG = "loading.svg";
        private Timer _searchTimer;

        /// <summary>
        /// Most results rendered for one response; the count label still reports the full total and
        /// a note tells how many were cut.
        /// </summary>
        private const int RESPONSE_LIMIT = 100;

        /// <summary>
        /// Null until the constructor or a session login sets it; the client-action handler ignores
        /// every request while it is null.
        /// </summary>
        private OzFriend _loggedInFriend;

        /// <summary>
        /// Builds a list with auto left and right margins (so it is centred) that holds only the
        /// "To find me use:" caption.
        /// </summary>
        private OzGPC createMyId()
        {
            OzGPC_List idCaption = new OzGPC_List
            {
                CSS =
                {
		            Box =
                    {
						MarginLeft = "auto",
						MarginRight = "auto"
                    }
                }
            };
            idCaption.CSSUpdate();
            idCaption.ItemDistance = "0px";
            OzGPC_Label label2 = new OzGPC_Label("To find me use:");
            label2.Class = "idLabelCaption";
            idCaption.Add(label2);

            return idCaption;
        }

        /// <summary>
        /// Stacks the optional title, the search box and the optional examples; title and examples
        /// appear only when the header and footer are enabled.
        /// </summary>
        private OzGPC createSearchInputArea()
        {
            OzGPC title = createTitleIconAndLabel();
            OzGPC searchbox = createSearchTextBox();

            OzGPC_List searchInputArea = new OzGPC_List {ItemDistance = "10px"};
			searchInputArea.CSS.Box.MinHeight = "30px";
			searchInputArea.CSS.Box.MarginLeft = "auto";
			searchInputArea.CSS.Box.MarginRight = "auto";
            searchInputArea.CSSUpdate();

            if (_displayHeaderAndFooter)
                searchInputArea.Add(title, "100%", "auto");
            
            searchInputArea.Add(searchbox);
            if (_displayHeaderAndFooter)
                searchInputArea.Add(createExamples());
            return searchInputArea;
        }

        private OzGPC createTitleIconAndLabel()
        {
            OzGPC_Label label = new OzGPC_Label("Find friends");
	        label.FontSize = 32;
			label.CSS.Box.MinHeight = "23px";
            label.CSSUpdate();
            OzGPC_Image icon = new OzGPC_Image("searchicon.png");
			icon.CSS.Box.Width = "32px";
			icon.CSS.Box.Height = "32px";
            icon.CSSUpdate();
            
            OzGPC_List innerList = new OzGPC_List();
			innerList.Orientation = OzListItemType.Horizontal;
			innerList.ItemDistance = "10px";
			innerList.CSS.Box.AlignItems = BoxAlignItems.Center;
            innerList.CSSUpdate();
            innerList.AddItems(icon, label);
            return innerList;
        }

        private OzGPC_TextBox _searchTextBox;        
        /// <summary>
        /// Sets the _searchTextBox field, which the key-up and click scripts, IndexB and Search()
        /// all read, so it must run before any of them.
        /// </summary>
        private OzGPC createSearchTextBox()
        {
            _searchTextBox = new OzGPC_TextBox(QUERY_STRING_NAME, "", "");
            _searchTextBox.Class = "searchInputBoxSmall";
            // Without header and footer the box gets the auto-width class and rounded 32px corners
            // instead of the small class.
            if (!_displayHeaderAndFooter)
            {
                _searchTextBox.Class = "searchInputBoxAuto";
                _searchTextBox.CSS.Border.Radius = "32px";
                _searchTextBox.CSSUpdate();
            }
            // The key-up script embeds the IDs of the loading container and response list, so both
            // must already exist when this runs.
            _searchTextBox.JS.Script.InitScript(OzScriptType.OnKeyUp);
            _searchTextBox.JS.Script.OnKeyUp.Function = new OzJSFunction(JS_OnKeyUp());
            
            OzGPC_Image searchButton = new OzGPC_Image("magnifier.svg");
            if (_displayHeaderAndFooter)
                searchButton.Class = "searchButtonSmall";  
			else
				searchButton.Class = "searchButtonAuto";              
            
            searchButton.JS.Script.InitScript(OzScriptType.OnClick);
            searchButton.JS.Script.OnClick.Function = new OzJSFunction(JS_SearchButtonClick());

			var content = new OzGPC_List
			{
				Orientation = OzListItemType.Horizontal,
				CSS =
				{
					Box =
					{
						Display = BoxDisplay.Block
					}
				}
			};
            content.CSSUpdate();
            
            content.Add(_searchTextBox);
            content.Add(searchButton);
            
            return content;
        }
        private OzGPC createExamples()
        {
            OzGPC examples = new OzGPC_Label("examples:<BR>username@domain.com<BR>+36201234567");
            examples.CSS.Text.FontSize = "8px";			
            examples.CSS.Box.MarginBottom = "10px";
            examples.CSS.Box.MarginTop = "0px";
			examples.CSS.Color.Color = OzColor.DarkGray;
            examples.CSSUpdate();
            
            return examples;
        }

        /// <summary>
        /// Builds the client-side call string from element IDs; the values are read when the string
        /// is built, so a later ID change is not reflected.
        /// </summary>
        private string JS_OnKeyUp()
        {
            return " searchBoxKeyUp(event,'" + ID + "', '" + _searchTextBox.ID + "', '" + _loadingContainer.ID + "', '" + _responseList.ID + "');";
        }

        private string JS_SearchButtonClick()
        {
            return " searchButtonClick('" + ID + "', '" + _searchTextBox.ID + "', '" + _loadingContainer.ID + "', '" + _responseList.ID + "');";
        }

        private OzGPC_List _loadingContainer;
        /// <summary>
        /// Builds the indicator hidden (display none) and stores it in _loadingContainer; Search()
        /// makes it visible and clearScreen hides it again.
        /// </summary>
        private OzGPC createLoadingIndicator()
        {
            OzGPC_Image image = new OzGPC_Image(LOADING_IMG);
            image.AddClass("loadingIcon");

        
            _loadingContainer = new OzGPC_List();
            _loadingContainer.Orientation = OzListItemType.Horizontal;
            _loadingContainer.AddClass("loadingContainer");
            _loadingContainer.CSS.Text.TextAlign = TextAlign.Center;
            _loadingContainer.CSS.Box.Display = BoxDisplay.None;
            _loadingContainer.CSS.Box.MarginLeft = "auto";
            _loadingContainer.CSS.Box.MarginRight = "auto";
            _loadingContainer.CSSUpdate();
            _loadingContainer.Add(image);
            _loadingContainer.Add(new OzGPC_Label("Searching..."));
            return _loadingContainer;

        }

        /// <summary>
        /// Accepts only a "Search" action that carries both searchBoxValue and a queryStringName
        /// equal to this box's name, from a logged-in friend with an account; any other request
        /// returns with nothing changed.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (_loggedInFriend == null)
                return;

            if (!request.RequestParamList.ContainsKey("ca"))
                return;


            if (!request.RequestParamList["ca"].Equals("Search"))
                return;

            if (!request.RequestParamList.ContainsKey("searchBoxValue"))
                return;

            if (!request.RequestParamList.ContainsKey("queryStringName"))
                return;

            String queryString = request.RequestParamList["searchBoxValue"];
            if (!request.RequestParamList["queryStringName"].Equals(QUERY_STRING_NAME))
                return;


            if (_loggedInFriend.Account == null)
                return;

            // The query is saved before sending, so that the response handler can match the
            // returned query against it.
            _searchQuery = queryString;
            Search(_searchQuery);

        }

        /// <summary>
        /// Starts the timeout before sending, so a response that arrives at once still finds the
        /// timer running and stops it.
        /// </summary>
        public void Search(string query)
        {
            startTimer();
            _searchQuery = query;
            _loggedInFriend.Account.SendFriendSearchRequest(query);
        }

        /// <summary>
        /// Shows the loading indicator on the client first, then searches for the text box's
        /// current value.
        /// </summary>
        public void Search()
        {
            _loadingContainer.CSS.Box.Display = BoxDisplay.Initial;
            _loadingContainer.CSSUpdate();
            _loadingContainer.Refresh();


            String searchstring = _searchTextBox.Value;
            Search(searchstring);
        }

        /// <summary>
        /// Creates the 15000 ms (15 s) timer once and reuses it; each call restarts the full
        /// interval.
        /// </summary>
        private void startTimer()
        {
            if (_searchTimer == null)
            {
                _searchTimer = new Timer(15000);
            }

            // Detaching first keeps the handler attached exactly once; Stop followed by Start
            // restarts the countdown.
            stopTimer();
            _searchTimer.Elapsed += searchTimer_Elapsed;
            _searchTimer.Start();
        }

        private void stopTimer()
        {
            if (_searchTimer == null)
            {
                return;
            }
            _searchTimer.Elapsed -= searchTimer_Elapsed;
            _searchTimer.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread after 15 s with no matching response; it stops the timer so
        /// the message is shown once and not every interval.
        /// </summary>
        private void searchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_searchTimer == null)
            {
                return;
            }

            stopTimer();
            displaySearchTimeout();
        }

        /// <summary>
        /// Replaces any shown results with the no-results label and puts _responseList back into
        /// the container, since clearSearchResponse may have emptied it.
        /// </summary>
        private void displaySearchTimeout()
        {
            clearScreen();
            displayQueryFailed();

            _searchResponseContainer.Content = _responseList;
            _searchResponseContainer.Refresh();
        }

        /// <summary>
        /// Sets the field to null after disposing so that a later stop, start or elapsed call sees
        /// no timer.
        /// </summary>
        private void disposeTimer()
        {
            if (_searchTimer == null)
            {
                return;
            }
            stopTimer();
            _searchTimer.Dispose();
            _searchTimer = null;
        }


        /// <summary>
        /// Creates a new friend search component.
        /// </summary>
        public OzGPC_ChatSearch()
            : this(null)
        {

        }

        /// <summary>
        /// Passes no friend to the main constructor, so the user is resolved from the session in
        /// IndexB; a non-null postfix makes that lookup use the postfixed login key.
        /// </summary>
        public OzGPC_ChatSearch(String sessionVarPostfix)
            : this(null, true, false)
        {
            _sessionVarPostfix = sessionVarPostfix;
        }

        private bool _fixedFriend;
        private bool _displayHeaderAndFooter;
        private bool _instantSearch;
        private string _sessionVarPostfix;
        private string _searchQuery;
        private OzGPC_List _searchDialog;
        private OzGPC_Button _backbutton;

        /// <summary>
        /// Creates a new friend search component for the given friend.
        /// </summary>
        public OzGPC_ChatSearch(OzFriend user, bool displayHeaderAndFooter = true, bool instantSearch = false)
        {
            // With a fixed friend, loginSessionFriend accepts a session without a stored account
            // and keeps this friend.
            _fixedFriend = user != null;
            _displayHeaderAndFooter = displayHeaderAndFooter;
            _instantSearch = instantSearch;

            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            CSS.Box.Margin = "10px";
            CSSUpdate();
            // Subscribes only when the friend has an account; otherwise _loggedInFriend stays null
            // until a session login.
            if (user != null && user.Account != null)
            {
                _loggedInFriend = user;
                _loggedInFriend.Account.OnSearchResponseReceived += _user_OnSearchResponseReceived;
            }

            Add(createSearchDialog());

            if (displayHeaderAndFooter) createFooter();
        }

        private void createFooter()
        {
            Add(createHR());
            Add(createBackButton());
        }

        private OzGPC createHR()
        {
            OzGPC hr = new OzGPC_HR("210px", "1px");
            hr.CSS.BuildCSSFromString("background-image: linear-gradient(to right, #ccc, #333, #ccc); border: 0; margin-top:15px;");
            hr.CSSUpdate();
            hr.Class += " headRow";
            return hr;
        }

        /// <summary>
        /// The click handler is replaced by browser history back with SendDefault off;
        /// redirectBrowserToChatHome later overrides it with a fixed URL.
        /// </summary>
        private OzGPC createBackButton()
        {
            _backbutton = new OzGPC_Button("Back to friendlist");
            _backbutton.Class = "OzBlueControlButton OzControlButton";
            _backbutton.CSS.Box.MinHeight = "30px";
            _backbutton.CSS.Box.MarginLeft = "auto";
            _backbutton.CSS.Box.MarginRight = "auto";
            _backbutton.CSSUpdate();
            _backbutton.JS.Script.OnClick.Function.Custom = "window.history.back()";
            _backbutton.JS.Script.OnClick.Function.SendDefault = false;
            return _backbutton;
        }


        /// <summary>
        /// Adds the component's stylesheet and script to the base head elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("ChatSearch.css"));
            result.Add(new OzHtmlHead_Script("SearchFriends.js"));
            return result;
        }

        /// <summary>
        /// Called when the component is loaded.
        /// </summary>
        /// <param name="r">The request that loads the component.</param>
        public override void IndexB(OzHttpRequestParams r)
        {

            // When no user can be resolved, the back button target and the onload script are set
            // before the normal load.
            if (!loginSessionFriend(r))
            {
                redirectBrowserToChatHome(r);
                base.IndexB(r);
                return;
            }
            // Focuses the query box only after the logged-in friend has been resolved.
            _searchTextBox.SetFocus(r.Response);
            base.IndexB(r);
        }

        /// <summary>
        /// Resolves the chat account for this request and logs it in, returning false when there is
        /// none. With a postfix, the session must hold "LoginForm_&lt;postfix&gt;_ChatAccount", or
        /// the lookup fails at once.
        /// </summary>
        private bool loginSessionFriend(OzHttpRequestParams r)
        {
            string id = null;
            if (_sessionVarPostfix != null)
            {
                string _sessionVarNamePrefix = "LoginForm_" + _sessionVarPostfix + "_ChatAccount";

                if (!r.Session.TryGetPersistentSessionData(_sessionVarNamePrefix, out id))
                {
                    return false;
                }
            }

            OzChatAccount loggedInUser = null;
            if (String.IsNullOrEmpty(id))
            { // No account in the session: use the fixed friend or the session's user.
                if (_fixedFriend)
                    return true;

                id = r.Session.UserID;

                if (!OzChatAccountManager.Instance.FindChatAccount(r, out loggedInUser))
                {
                    return false;
                }
            }
            else
            { // Otherwise, use the account stored in the session.
                // The check ignores case, so "Guest@LocalHost..." is refused as well.
                if (id.ToLowerInvariant().StartsWith("guest@localhost"))
                { // guest accounts cannot search
                    return false;
                }

                if (!OzChatAccountManager.Instance.TryFindChatAccount(id, out loggedInUser))
                {
                    return false;
                }
            }

            return loginGuiUser(r, loggedInUser);
        }

        /// <summary>
        /// Maps the account to its shared friend object and, only when the friend changes, moves
        /// the response subscription and clears the old results and query.
        /// </summary>
        private bool loginGuiUser(OzHttpRequestParams r, OzChatAccount chatAccount)
        {
            var sessionFriend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(chatAccount.ToFriend());

            if (_loggedInFriend != sessionFriend)
            {
                //unsubscribe from old user before logging in new user, if friend in current object is to change
                unsubscribeFromFriendSearchResposne();
            }

            //if friend is not logged in, or different friend is logged in
            if (_loggedInFriend == null || _loggedInFriend != sessionFriend)
            {
                //if search results are not empty, then erase them
                clearSearchResponse();

                _loggedInFriend = sessionFriend;
                subscribeToFriendSearchResposne();
            }
            return true;
        }

        /// <summary>
        /// Returns without clearing anything if the UI is not built yet. A foreign container
        /// content is disposed, while the shared _responseList is only emptied, because it is
        /// reused for later results.
        /// </summary>
        private void clearSearchResponse()
        {
            if (_searchResponseContainer == null)
                return;

            if (_searchTextBox == null)
                return;

            //clear current content of search response container
            if (_searchResponseContainer.Content != null)
            {
                if (_searchResponseContainer.Content != _responseList)
                    _searchResponseContainer.Content.Dispose();
                else if (_responseList.Count > 0)
                    _responseList.Clear(true);
                _searchResponseContainer.Content = null;
            }

            //clear query string
            _searchTextBox.Value = string.Empty;
        }

        private void unsubscribeFromFriendSearchResposne()
        {
            if (_loggedInFriend == null)
            {
                return;
            }

            if (_loggedInFriend.Account == null)
            {
                return;
            }

            _loggedInFriend.Account.OnSearchResponseReceived -= _user_OnSearchResponseReceived;
        }


        /// <summary>
        /// Removing before adding keeps the handler attached once even if this friend was already
        /// subscribed, such as from the constructor.
        /// </summary>
        private void subscribeToFriendSearchResposne()
        {
            if (_loggedInFriend.Account == null)
            {
                return;
            }

            _loggedInFriend.Account.OnSearchResponseReceived -= _user_OnSearchResponseReceived;
            _loggedInFriend.Account.OnSearchResponseReceived += _user_OnSearchResponseReceived;
        }


        /// <summary>
        /// In the embedded browser the back button goes to the chat client home and the init script
        /// gets true; elsewhere it goes to Home with false.
        /// </summary>
        private void redirectBrowserToChatHome(OzHttpRequestParams r)
        {
            string onload;
            if (r.Session.IsOurEmbeddedBrowser())
            {
                if (_backbutton != null)
                {
                    _backbutton.JS.Script.OnClick.Function = new OzJSFunction("window.location.href='/Chat/?a=Chat client home'");
                }
                onload = " initAddFriendComponent('" + _searchTextBox.ID + "', true); ";
            }
            else
            {
                if (_backbutton != null)
                {
                    _backbutton.JS.Script.OnClick.Function = new OzJSFunction("window.location.href='/Chat/?a=Home'");
                }
                onload = " initAddFriendComponent('" + _searchTextBox.ID + "', false); ";
            }

            // The Contains check stops repeated page loads from appending the same init call again
            // and again.
            if (OnLoad == null || !OnLoad.Contains(onload))
            {
                OnLoad += onload;
            }
        }



        /// <summary>
        /// Runs the search-button script inside the current response, with the same IDs as a button
        /// click.
        /// </summary>
        private void sendEmptySearch(OzHttpRequestParams r)
        {
            r.Response.ExecuteInCurrentResponse(JS_SearchButtonClick());
        }

        private OzGPC createSearchDialog()
        {
            _searchDialog = createSearchDialogGPC();
            _searchDialog.AddClass("add-friend-dialog");
            return _searchDialog;
        }
        /// <summary>
        /// The indicator and response container are created before the input area because the box's
        /// scripts read their IDs; they are added in input, indicator, results order.
        /// </summary>
        private OzGPC_List createSearchDialogGPC()
        {
            var result = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "3px"
            };

            OzGPC loadingIndicator = createLoadingIndicator();
            OzGPC searchResponseContainer = createSearchResponseContainer();
            OzGPC searchBox = createSearchInputArea();


            result.Add(searchBox);
            result.Add(loadingIndicator);
            result.Add(searchResponseContainer);
            return result;
        }


        /// <summary>
        /// Builds the shared _responseList and the container that shows it, inside a full-width
        /// wrapper.
        /// </summary>
        private OzGPC createSearchResponseContainer()
        {
            _responseList = new OzGPC_List
            {
                ItemDistance = "3px"
            };
	        _responseList.CSS.Box.Width = "100%";
            _responseList.CSSUpdate();


            _searchResponseContainer = new OzGPC_Container();
            _searchResponseContainer.AddClass("searchResponseContainer");

            var result = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                CSS =
                {
                    Box =
                    {
                        Width = "100%"
                    }
                }
            };
            result.CSSUpdate();
            result.Add(_searchResponseContainer);

            return result;
        }

        private OzGPC_List _responseList;
        private OzGPC_Container _searchResponseContainer;
        /// <summary>
        /// Raised by the account, perhaps on a different thread; ignores replies to any query but
        /// the latest, so a slow answer for older text cannot replace newer results.
        /// </summary>
        private void _user_OnSearchResponseReceived(object sender, OzEventArgs<string, List<OzFriend>> e)
        {
            if (_searchQuery != e.Item1)
                return;

            
            // Stopping the timer here keeps the timeout from replacing results that have already
            // arrived.
            stopTimer();
            var result = createGPCFromSearchResponse(_searchQuery, e.Item2);
            _searchResponseContainer.Content = result;

            _searchResponseContainer.Refresh();
        }

        /// <summary>
        /// Always returns _responseList, filled with either the no-results label or the count,
        /// links and "more" note. The caller's list is changed, since the current user is removed
        /// from it.
        /// </summary>
        private OzGPC createGPCFromSearchResponse(String query, List<OzFriend> searchResponse)
        {
            clearScreen();

            removeCurrentUserFromSearchResponse(searchResponse);

            // Counting after removal means a response holding only the user, for example one match
            // that is themselves, shows "Could not find any friends."
            if (searchResponse.Count == 0)
            {
                displayQueryFailed();
            }
            else
            {
                displaySearchResult(searchResponse);
            }

            return _responseList;
        }




        /// <summary>
        /// Hides the indicator with a style refresh only, then empties the list, so the new
        /// response replaces the old one.
        /// </summary>
        private void clearScreen()
        {
            _loadingContainer.CSS.Box.Display = BoxDisplay.None;
            _loadingContainer.RefreshStyle();
            if (_responseList.Count > 0)
            {
                _responseList.Clear(true);
            }
        }

        private void displayQueryFailed()
        {
            OzGPC_Label label = new OzGPC_Label("Could not find any friends.");
            label.CSS.Box.MarginLeft = "auto";
            label.CSS.Box.MarginRight = "auto";
            label.CSSUpdate();
            _responseList.Add(label);
        }

        /// <summary>
        /// Adds the total count, a list of at most 100 result entries, then a note when results
        /// were cut.
        /// </summary>
        private void displaySearchResult(List<OzFriend> searchResponse)
        {
            display_Count(searchResponse);

            // The friend list is fetched once and reused for every result, rather than fetched per
            // entry.
            List<OzFriend> frindsOfLoggedInFriend = OzFriendshipManagerOfClient.Instance.GetFriendsOf(_loggedInFriend);

            OzGPC_List resultList = new OzGPC_List {ItemDistance = "3px"};
            resultList.AddClass("responseList");

            foreach (OzFriend possibleFriend in limit_ResponseCount(searchResponse))
            {
                addFriendLink(possibleFriend, frindsOfLoggedInFriend, resultList);
            }

            _responseList.Add(resultList);
            display_MoreAvailable(searchResponse);
        }

        private void display_Count(List<OzFriend> searchResponse)
        {
            OzGPC_Label label;
            if (searchResponse.Count == 1)
            {
                label = _responseList.Add_Label("1 friend found.", "auto", "auto");
            }
            else
            {
                label = _responseList.Add_Label(searchResponse.Count.ToString() + " friends found.", "auto", "auto");
            }

            label.CSS.Box.Margin = "auto";
            label.CSS.Box.MarginBottom = "10px";
            label.CSSUpdate();
        }

        /// <summary>
        /// Sorts by ConnectionID so that the cut is stable; for example 250 results keep the first
        /// 100 in that order, while 40 keep all 40.
        /// </summary>
        private List<OzFriend> limit_ResponseCount(List<OzFriend> searchResponse)
        {
            searchResponse = searchResponse.OrderBy(x => x.ConnectionID).ToList();
            int limit = searchResponse.Count;
            if (searchResponse.Count > RESPONSE_LIMIT)
            {
                limit = RESPONSE_LIMIT;
            }
            return searchResponse.GetRange(0, limit);
        }


        /// <summary>
        /// Adds nothing for 100 or fewer; for 250 it adds "(Displaying 1-100 of 250 results)".
        /// </summary>
        private void display_MoreAvailable(List<OzFriend> searchResponse)
        {
            if (searchResponse.Count <= RESPONSE_LIMIT)
            {
                return;
            }

            OzGPC_Label moreAvailable = new OzGPC_Label("(Displaying 1-" + RESPONSE_LIMIT.ToString() + " of " + searchResponse.Count.ToString() + " results)");
            moreAvailable.CSS.Box.MarginTop = "10px";
            moreAvailable.CSSUpdate();

            _responseList.Add(moreAvailable);
        }

        /// <summary>
        /// An entry is marked as already a friend when any friend in the list Matches it.
        /// </summary>
        private void addFriendLink(OzFriend possibleFriend, List<OzFriend> alreadyFriends, OzGPC_List resultList)
        {
            OzFriend isAlreadyYourFriend = alreadyFriends.Find(f => f.Matches(possibleFriend));
            var result = new OzGPC_FriendAsSearchResult(_loggedInFriend, possibleFriend, isAlreadyYourFriend != null);
            resultList.Add(result);
        }

        /// <summary>
        /// Removes only the first entry that Matches the logged-in friend; a second match would
        /// stay.
        /// </summary>
        private void removeCurrentUserFromSearchResponse(List<OzFriend> searchResponse)
        {
            OzFriend matched = null;
            foreach (var sr in searchResponse)
            {
                if (sr.Matches(_loggedInFriend))
                {
                    matched = sr;
                    break;
                }
            }

            if (matched != null)
            {
                searchResponse.Remove(matched);
            }
        }



        /// <summary>
        /// Checks IsDisposed again inside the SYNC lock, so that two threads that both pass the
        /// first check dispose only once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // The timer goes first, so no new timeout fires into the controls that are
                // disposed after it.
                disposeTimer();
                disposeAddFriendDialog();
                disposeBackButton();
                disposeLoadingContainer();
                disposeResponseList();
                disposeSearchResponseContainer();
                disposeSearchTextBox();

                base.Dispose();
            }
        }

        private void disposeAddFriendDialog()
        {
            if (_searchDialog != null)
            {
                _searchDialog.Dispose();
                _searchDialog = null;
            }
        }

        private void disposeBackButton()
        {
            if (_backbutton != null)
            {
                _backbutton.Dispose();
                _backbutton = null;
            }
        }

        private void disposeLoadingContainer()
        {
            if (_loadingContainer != null)
            {
                _loadingContainer.Dispose();
                _loadingContainer = null;
            }
        }

        private void disposeResponseList()
        {
            if (_responseList != null)
            {
                _responseList.Dispose();
                _responseList = null;
            }
        }

        private void disposeSearchResponseContainer()
        {
            // Unsubscribes from the account's event, so a late search response no longer reaches
            // this disposed component.
            if (_loggedInFriend != null && _loggedInFriend.Account != null)
                _loggedInFriend.Account.OnSearchResponseReceived -= _user_OnSearchResponseReceived;

            if (_searchResponseContainer != null)
            {
                _searchResponseContainer.Dispose();
                _searchResponseContainer = null;
            }
        }

        private void disposeSearchTextBox()
        {
            if (_searchTextBox != null)
            {
                _searchTextBox.Dispose();
                _searchTextBox = null;
            }
        }
    }
}

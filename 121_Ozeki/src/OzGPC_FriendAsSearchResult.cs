/*
 * A search result row for a possible friend. It shows the friend's name and an action button,
 * plus, for connection types that need an address, a hidden form with an address textbox, a help
 * icon and its own Add button. The action button's label acts as its state. "Add" sends a
 * friendship request at once. "Next" shows the form and "Hide" closes it. A request goes through
 * the chat account matching the user's connection ID, using a fork of the possible friend whose
 * address is replaced by the textbox value when one is entered.
 */
namespace Ozeki {
  public class OzGPC_FriendAsSearchResult : OzGPC_List {
    private OzGPC_List _toAddressLine;
    private OzGPC_TextBox _toAddress;
    private OzGPC_Button _toAddressAddButton;
    private OzFriend _myself;
    private OzFriend _possibleFriend;
    private OzGPC_FriendLabel _friendNameLabel;
    private OzGPC_List _friendLine;
    private OzGPC_Button _addButton;

    /// <summary>
    /// The order matters: the friend line must exist before the name label and button are added to
    /// it, and the address form is added last so it sits below that line.
    /// </summary>
    public OzGPC_FriendAsSearchResult(OzFriend myself, OzFriend possibleFriend, bool alreadyFriend) {
      Orientation = OzListItemType.Vertical;
      AddClass("friendAddLink");
      ItemDistance = "1px";
      _possibleFriend = possibleFriend;
      _myself = myself;

      createFriendLine();
      createFriendNameLabel();
      createAddButton(alreadyFriend);
      createToAddressForm();
    }

    private void createFriendLine() {
      _friendLine = new OzGPC_List();
      _friendLine.Orientation = OzListItemType.Horizontal;
      _friendLine.ItemDistance = "3px";
      Add(_friendLine);
    }

    private void createFriendNameLabel() {
      _friendNameLabel = new OzGPC_FriendLabel(_possibleFriend);
      _friendNameLabel.CSS.Box.Width = "160px";
      _friendNameLabel.CSSUpdate();
      _friendLine.Add(_friendNameLabel);
    }

    /// <summary>
    /// "Next" is used instead of "Add" when the friend type requires an address; AddOrNext_OnClick
    /// branches on this label.
    /// </summary>
    private void createAddButton(bool alreadyFriend) {
      string addButtonLabel = "Add";
      if (_possibleFriend.AddressRequired) {
        addButtonLabel = "Next";
      }
      
      _addButton = new OzGPC_Button(addButtonLabel);
      _addButton.CSS.Box.MinWidth = "40px";
      _addButton.CSS.Box.MarginLeft = "10px";
      _addButton.CSSUpdate();
      // The handler is attached even for an existing friend; the button is disabled instead of
      // left unwired.
      _addButton.JS.OnClick += AddOrNext_OnClick;
      if (alreadyFriend) {
        AddClass("alreadyFriend");
        _addButton.Enabled = false;
      } else {
        _addButton.AddClass("cursorPointer");
      }
      _friendLine.Add(_addButton);
    }

    /// <summary>
    /// Only the label "Add" sends a request, and the button is disabled first so the request cannot
    /// be sent twice. "Next" and "Hide" both toggle the address form.
    /// </summary>
    private void AddOrNext_OnClick(object sender, OzAjaxUpdateArgs e) {
      if (_addButton.Label == "Add") {
        _addButton.Enabled = false;
        _addButton.Refresh();
        sendFriendshipRequest();
        return;
      }
      switchToAddressVisibility(e);
    }

    private void sendFriendshipRequest() {
      // The address override is applied to the object returned by Fork, not to _possibleFriend
      // itself.
      OzFriend friendAddress = _possibleFriend.Fork();
      // An empty or missing textbox keeps the address the friend already has.
      if (_toAddress != null && !string.IsNullOrEmpty(_toAddress.Value)) {
        friendAddress.Address = _toAddress.Value;
      }
      OzChatAccountManager.Instance.FindChatAccount(_myself.ConnectionID).SendFriendshipRequest(friendAddress);
    }

    private void createToAddressForm() {
      // Without an address requirement the form fields stay null. The button then reads "Add" and
      // never opens the form, so nothing touches them.
      if (!_possibleFriend.AddressRequired) {
        return;
      }
      _toAddressLine = new OzGPC_List();
      _toAddressLine.ItemDistance = "5px";
      // Starts hidden; switchToAddressVisibility reads this Display value to decide whether to
      // show or hide.
      _toAddressLine.CSS.Box.Display = BoxDisplay.None;
      _toAddressLine.CSSUpdate();

      _toAddress = new OzGPC_TextBox();
      _toAddress.Placeholder = "Enter the address.";
      _toAddress.CSS.Box.MarginLeft = "2px";
      _toAddress.CSS.Box.Width = "160px";
      _toAddress.CSS.Box.Height = "24px";
      _toAddress.CSS.Border.ColorStr = "blue";
      _toAddress.CSSUpdate();
      _toAddressLine.Add(_toAddress);

      OzGPC popup = createPopup(getPopupDesc());
      _toAddressLine.Add(popup);

      _toAddressAddButton = new OzGPC_Button("Add");
      _toAddressAddButton.CSS.Box.MinWidth = "40px";
      _toAddressAddButton.CSS.Box.MarginLeft = "6px";
      _toAddressAddButton.CSS.Box.MarginTop = "3px";
      _toAddressAddButton.CSS.Border.ColorStr = "blue";
      _toAddressAddButton.CSSUpdate();
      _toAddressAddButton.JS.OnClick += ToAddressAdd_OnClick;
      _toAddressLine.Add(_toAddressAddButton);

      Add(_toAddressLine);
    }

    /// <summary>
    /// TypeNameNice is inserted into HTML markup and shown in bold in the tooltip.
    /// </summary>
    private string getPopupDesc() {
      return "This is a <b>"+ _possibleFriend.TypeNameNice + "</b> connection. To  setup a friend using this connection you need to provide an address.<br><br>"+
        "Depending on the connection type you can provide the e-mail address, the mobile phone number, or the appropriate address to identify your friend.";
    }

    /// <summary>
    /// Reverses showToAddressList: it removes the frame styles from the row, resets the button to
    /// "Next" with its default colours, restores the 160px label width and hides the form.
    /// </summary>
    private void hideToAddressList(OzAjaxUpdateArgs e) {
      CSS.Remove("background-color");
      CSS.Remove("border-radius");
      CSS.Remove("padding");
      CSS.Remove("border-color");
      CSS.Remove("border-style");
      CSS.Remove("border-width");
      CSSUpdate();
      Refresh();

      _addButton.Label = "Next";
      _addButton.CSS.Remove("color");
      _addButton.CSS.Remove("border-color");
      _addButton.CSS.Remove("background");
      _addButton.CSSUpdate();
      _addButton.Refresh();

      _friendNameLabel.CSS.Box.Width = "160px";
      _friendNameLabel.CSSUpdate();
      _friendNameLabel.Refresh();

      _toAddressLine.CSS.Box.Display = BoxDisplay.None;
      _toAddressLine.CSSUpdate();
      _toAddressLine.Refresh();
    }

    /// <summary>
    /// Frames the row with a dotted border, relabels the button "Hide", narrows the name label to
    /// 154px, shows the form and focuses the textbox through the AJAX response.
    /// </summary>
    private void showToAddressList(OzAjaxUpdateArgs e) {
      CSS.Background.ColorStr = "white";
      CSS.Border.Radius = "8px";
      CSS.Border.Style = OzBorderStyle.Dotted;
      CSS.Border.Width = "1px";
      CSS.Border.ColorStr = "darkgray";
      CSS.Box.Padding = "5px";
      CSSUpdate();
      Refresh();

      _addButton.Label = "Hide";
      _addButton.CSS.Color.ColorStr = "darkgray";
      _addButton.CSS.Background.Background = "white";
      _addButton.CSS.Border.ColorStr = "lightgray";
      _addButton.CSSUpdate();
      _addButton.Refresh();

      _friendNameLabel.CSS.Box.Width = "154px";
      _friendNameLabel.CSSUpdate();
      _friendNameLabel.Refresh();

      _toAddressLine.CSS.Box.Display = BoxDisplay.Block;
      _toAddressLine.CSSUpdate();
      _toAddressLine.Refresh();

      _toAddress.SetFocus(e.Response);
    }

    /// <summary>
    /// A help icon with the description as its tooltip; the negative margins shift it up and to the
    /// left.
    /// </summary>
    private OzGPC createPopup(string text) {
      OzGPC popup = new OzGPC_Image("question.svg");
      popup.Class = "PopUp VerticalLabel";
      popup.CSS.Box.MarginTop = "-3px";
      popup.CSS.Box.MarginLeft = "-20px";
      popup.CSS.Box.Width = "16px";
      popup.CSSUpdate();
      OzGPCEx_ToolTip.AddToolTip(popup, text, null);
      return popup;
    }

    /// <summary>
    /// The current state is read from the server-side CSS value that show and hide set.
    /// </summary>
    private void switchToAddressVisibility(OzAjaxUpdateArgs e) {
      if (_toAddressLine.CSS.Box.Display != BoxDisplay.Block) {
        showToAddressList(e);
      } else {
        hideToAddressList(e);
      }
    }

    /// <summary>
    /// After sending, it collapses the form and clears the textbox so the next open starts empty.
    /// </summary>
    private void ToAddressAdd_OnClick(object sender, OzAjaxUpdateArgs e) {
      sendFriendshipRequest();
      hideToAddressList(e);
      _toAddress.Clear();
      _toAddress.Refresh();
    }

    /// <summary>
    /// Detaches both click handlers before the base disposal, under the same double-checked
    /// IsDisposed pattern.
    /// </summary>
    public override void Dispose() {
      if (IsDisposed) {
        return;
      }
      lock (SYNC) {
        if (IsDisposed) {
          return;
        }
        disposeAddButton();
        disposeToAddressAddButton();
        base.Dispose();
      }
    }

    /// <summary>
    /// Skips the unsubscribe when the button or its JS object is null.
    /// </summary>
    private void disposeAddButton() {
      if (_addButton == null) {
        return;
      }
      if (_addButton.JS == null) {
        return;
      }
      _addButton.JS.OnClick -= AddOrNext_OnClick;
    }

    private void disposeToAddressAddButton() {
      if (_toAddressAddButton == null) {
        return;
      }
      if (_toAddressAddButton.JS == null) {
        return;
      }
      _toAddressAddButton.JS.OnClick -= ToAddressAdd_OnClick;
    }
  }
}

/*
 * Shows SMS wall messages on a web page as chat balloons inside a message list, with a logo and an
 * optional header line placed above or below the list. The constructor copies display settings
 * from the SMS wall configuration into cached fields, builds the layout and subscribes to
 * configuration, message, ignore-list and forbidden-word events. New messages enter through
 * AddMessage or AddWelcomeMessage, which rely on InitDisplayMessage to moderate the text, choose
 * the balloon side and drop the oldest entries. ConfigUpdated compares each cached value with the
 * current configuration and reapplies only what changed. Most walks over _messagesList take the
 * SYNC lock, and Dispose detaches every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Ozeki.Ext.SMS;
using Ozeki.Gui;
using Ozeki.Base;

namespace Ozeki
{
    /// <summary>
    /// The SMS display.
    /// </summary>
    public class Page_SMSDisplay : OzGPC_List
    {
        /// <summary>
        /// The messages list.
        /// </summary>
        private OzGPC_List _messagesList;

        /// <summary>
        /// The container's subcontainer
        /// </summary>
        private OzGPC_List _display;

        /// <summary>
        /// The logo.
        /// </summary>
        private OzGPC_Image _logo;

        /// <summary>
        /// The header text
        /// </summary>
        private OzGPC_Label _headerLabel;

        /// <summary>
        /// The background image
        /// </summary>
        private string _backgroundImage;

        /// <summary>
        /// The number mode
        /// </summary>
        private OzConf_SMSWallDisplay.PhoneNumberDisplayMode _numberMode;

        /// <summary>
        /// The header text
        /// </summary>
        private string _headerText;

        /// <summary>
        /// The header font size
        /// </summary>
        private int _headerFontSize;

        /// <summary>
        /// The maximum number of the messages
        /// </summary>
        private int _numberOfSMS;

        /// <summary>
        /// The list of the forbidden words
        /// </summary>
        private List<string> _forbiddenWords;

        /// <summary>
        /// SMS wall configuration
        /// </summary>
        private OzConf_SMSWallGeneral _config;

        /// <summary>
        /// Left balloon color
        /// </summary>
        private OzColor _leftballoonColor;

        /// <summary>
        /// Right balloon color
        /// </summary>
        private OzColor _rightballoonColor;

        /// <summary>
        /// Highlight color
        /// </summary>
        private OzColor _highlightColor;

        /// <summary>
        /// Left balloon font color
        /// </summary>
        private OzColor _leftballoonFontColor;

        /// <summary>
        /// Right balloon font color
        /// </summary>
        private OzColor _rightballoonFontColor;

        /// <summary>
        /// Highlighted font color
        /// </summary>
        private OzColor _highlightedFontColor;

        /// <summary>
        /// Header font color
        /// </summary>
        private OzColor _headerFontColor;

        /// <summary>
        /// Phone Number font color
        /// </summary>
        private OzColor _phoneNumberFontColor;

        /// <summary>
        /// If True - emojis could be displayed on the wall
        /// If False - emojis are changed to '?'
        /// </summary> 
        private bool _usingemoji;

        /// <summary>
        /// <see cref="OzGPC.HeadElements"/>
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            // The page's own stylesheets and scripts are added after the base head elements.
            // Commands this class later sends to browsers call script functions by name, so the
            // page depends on these includes being present.
            List<OzHtmlHead> headers = base.HeadElements();
            headers.Add(new OzHtmlHead_CSS("SMSDisplay.css"));
            headers.Add(new OzHtmlHead_Script("DisplayMessage_Animation.js"));
            headers.Add(new OzHtmlHead_Script("SMSDisplayFullScreen.js"));
            headers.Add(new OzHtmlHead_CSS("ChatBalloon.css"));
            return headers;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Page_SMSDisplay"/> class.
        /// </summary>
        public Page_SMSDisplay()
        {
            // SetBackground later writes the background image into this root element's CSS, so
            // this class is what carries the wall background.
            AddClass("SMSBackground");

            // The logo gets z-index 2 and _display gets z-index 1, so the logo is drawn above the
            // messages wherever they overlap.
            _logo = new OzGPC_Image("OZEKI_logo_with_website.png");
            _logo.Class = _logo.Class + " ozeki-logo noSelect";
            _logo.CSS.Box.ZIndex = "2";
            _logo.CSSUpdate();

            // The configuration manager raises this event for every configuration item.
            // Instance_OnItemUpdated keeps only updates whose ID matches this wall's
            // configuration.
            OzSMSWallConfigManager.Instance.OnItemUpdated += Instance_OnItemUpdated;

            // _config is read once here and then read live by the colour and size helpers. The
            // cached fields set below only hold the last applied values, so ConfigUpdated can
            // detect a change by comparing them with _config.
            _config = OzAppSMSWall.SMSWallConfig;

            // _headerText, _headerFontColor, _headerFontSize, _numberMode, _usingemoji and
            // _backgroundImage are not pre-filled, so the first SetBackground and SetPhoneNumber
            // calls compare against default values. If the configured phone-number mode equals the
            // enum's default value, no header container is created at start.
            _numberOfSMS = _config.DisplayConfig.NumberOfSMS;
            _leftballoonColor = _config.DisplayConfig.LeftBalloonColor;
            _rightballoonColor = _config.DisplayConfig.RightBalloonColor;
            _highlightColor = _config.DisplayConfig.HighlightColor;
            _leftballoonFontColor = _config.DisplayConfig.LeftBalloonFontColor;
            _rightballoonFontColor = _config.DisplayConfig.RightBalloonFontColor;
            _highlightedFontColor = _config.DisplayConfig.HighlightedFontColor;
            _phoneNumberFontColor = _config.DisplayConfig.SenderAddressFontColor;

            // Only items that are OzBlackWord are kept. Their names later act as
            // regular-expression patterns in ForbiddenWordModeration.
            _forbiddenWords = new List<string>();
            OzForbiddenWordsManager.Instance.Select().Where(x => x is OzBlackWord).Query().ForEach(x => _forbiddenWords.Add(x.Name));
            // Any change in the number of forbidden words rebuilds _forbiddenWords through
            // ForbiddenWords_OnItemCountChanged.
            OzForbiddenWordsManager.Instance.OnItemCountChanged += ForbiddenWords_OnItemCountChanged;

            // _display holds _messagesList plus at most one header container, placed either first
            // or last. SetPhoneNumber reads _display.Count > 1 as "a header container is present".
            _display = new OzGPC_List();
            _display.Class = _display.Class + " SMSDisplay";
            _display.CSS.Box.ZIndex = "1";
            _display.CSSUpdate();

            // Full width with flex 1 lets the message list fill the space in _display that the
            // header container leaves free.
            _messagesList = new OzGPC_List();
            _messagesList.CSS.Box.Width = "100%";
            _messagesList.CSS.Box.Flex = "1";
            _messagesList.CSSUpdate();
            _display.Add(_messagesList);

            AddItems(_display, _logo);

            // These three events remove already displayed balloons when a message is ignored or
            // deleted, or when its sender is put on the ignore list.
            OzWallSmsMessageManager.Instance.OnIgnoreMessage += SmsMessageManager_OnIgnore;
            OzWallSmsMessageManager.Instance.OnItemDeleted += SmsMessageManager_OnItemDeleted;
            OzIgnoreListManager.Instance.OnUserAddedToIgnoreList += IgnoreList_OnUserIgnored;

            // The list is still empty at this point, so this only sets the list's OnLoad script to
            // the full-screen subscription.
            SetSizeOfMessages();
            SetBackground();
            // The header text goes through CyneTraStrings.HtmlTagSafe before use. The argument
            // only matters when a new header container is built; an existing label is updated from
            // the configuration text directly.
            SetPhoneNumber(CyneTraStrings.HtmlTagSafe(_config.DisplayConfig.HeaderText));
        }

        private void Instance_OnItemUpdated(object sender, OzEventArgs<OzConf> e)
        {
            if (e.Item.ID == _config.ID)
            {
                ConfigUpdated();
            }
        }
        /// <summary>
        /// Removes every balloon whose SMS equals the ignored message, then logs the removal.
        /// </summary>
        private void SmsMessageManager_OnIgnore(object sender, OzEventArgs<OzWallSmsMessage> e)
        {
            Remove(msg => msg.Sms.Equals(e.Item));
            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug, $"The '{e.Item}' message remove from display");
        }

        private void SmsMessageManager_OnItemDeleted(object sender, OzEventArgs<OzWallSmsMessage> e)
        {
            Remove(msg => msg.Sms.Equals(e.Item));
        }

        /// <summary>
        /// A balloon is removed when its sender equals the ignored user's phone number or IP
        /// address. The null checks stop an empty field on the ignored user from counting as a
        /// match.
        /// </summary>
        private void IgnoreList_OnUserIgnored(object sender, OzEventArgs<OzIgnoredUser> e)
        {
            string num = e.Item.PhoneNumber;
            string ip = e.Item.IpAddress;
            Remove(msg => (num != null && msg.Sms.From == num) || (ip != null && ip.Equals(msg.Sms.From)));
        }

        /// <summary>
        /// Works in two passes: it first collects the matching balloons, then removes them.
        /// Removing inside the first foreach would change _messagesList while it is being
        /// enumerated.
        /// </summary>
        private void Remove(Func<OzGPC_DisplayMessage, bool> checkFunction)
        {
            if (_messagesList != null)
            {
                bool modified = false;
                List<OzGPC> removed = new List<OzGPC>();
                foreach (OzGPC item in _messagesList)
                {
                    // Items that are not OzGPC_DisplayMessage are skipped and never passed to the
                    // predicate.
                    if (item is OzGPC_DisplayMessage && checkFunction(item as OzGPC_DisplayMessage))
                    {
                        removed.Add(item);
                        modified = true;
                    }
                }

                if (modified)
                {
                    foreach (OzGPC_DisplayMessage item in removed)
                    {
                        _messagesList.Remove(item, true);
                        // Clearing IsVisibleOnGui marks the SMS as no longer shown on the wall.
                        item.Sms.IsVisibleOnGui = false;
                    }

                    // Removal shifts indexes, and Dialog mode picks the balloon side by index
                    // parity, so sides and colours are reapplied. Example: balloons at 0 Left, 1
                    // Right, 2 Left; after removing index 1, the old index 2 moves to 1 and
                    // becomes Right.
                    UpdateMessageDisplay();
                }
            }
        }

        private void ForbiddenWords_OnItemCountChanged(object sender, EventArgs e)
        {
            // A new list is built and the reference swapped instead of clearing the old one. A
            // ForbiddenWordModeration loop that is already running keeps enumerating the old list.
            _forbiddenWords = new List<string>();
            OzForbiddenWordsManager.Instance.Select().Where(x => x is OzBlackWord).Query().ForEach(x => _forbiddenWords.Add(x.Name));
        }

        private void SmsMessageManager_OnDisplayMessage(object sender, OzEventArgs<OzWallSmsMessage> e)
        {
            AddMessage(e.Item);
        }

        /// <summary>
        /// Highlights the SMS.
        /// </summary>
        /// <param name="message">The message.</param>
        public void HighlightSms(OzWallSmsMessage message)
        {
            // Reuses the highlight handler with the message passed as the sender. The caller is
            // expected to have set IsHighlighted on the message already.
            Sms_OnMessageHighlighted(message, null);
        }

        private void Sms_OnMessageHighlighted(object sender, EventArgs e)
        {
            // If the sender is not an OzWallSmsMessage, sms is null, nothing matches, and every
            // balloon loses its highlight.
            OzWallSmsMessage sms = sender as OzWallSmsMessage;
            lock (SYNC)
            {
                foreach (OzGPC item in _messagesList)
                {
                    OzGPC_DisplayMessage msg = item as OzGPC_DisplayMessage;
                    // Every other message has its highlight flag cleared. The flag of the given
                    // message is only read, to log whether it was highlighted or un-highlighted.
                    if (msg.Sms != sms)
                    {
                        msg.Sms.IsHighlighted = false;
                    }
                    else
                    {
                        string highlighted = ((sms).IsHighlighted ? "highlighted" : "removed");
                        OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug,
                            $"The '{sms.MessageText}' message is {highlighted}");
                    }

                    // All balloons are recoloured, not only the target, because any of them may
                    // just have lost its highlight.
                    setChatballoonBG(msg);
                    setChatBalloonFontColor(msg);
                }
            }
            _messagesList.Refresh();
        }

        private void ConfigUpdated()
        {
            // Reapplies sides and colours for the current display mode, then the background, the
            // emoji setting and the header. The change checks below follow.
            UpdateMessageDisplay();
            SetBackground();
            ReplaceMessage();
            SetPhoneNumber(CyneTraStrings.HtmlTagSafe(_config.DisplayConfig.HeaderText));
            // Example: the list holds 10 balloons and NumberOfSMS drops to 6. removeCount is 4,
            // and the oldest balloon at index 0 is removed four times.
            if (_numberOfSMS != _config.DisplayConfig.NumberOfSMS)
            {
                _numberOfSMS = _config.DisplayConfig.NumberOfSMS;
                if (_messagesList.Count > _config.DisplayConfig.NumberOfSMS)
                {
                    int removeCount = _messagesList.Count - _config.DisplayConfig.NumberOfSMS;
                    for (int i = 0; i < removeCount; i++)
                    {
                        (_messagesList[0] as OzGPC_DisplayMessage).Sms.IsVisibleOnGui = false;
                        _messagesList.RemoveAt(0);
                    }

                }
                // Sizes depend on NumberOfSMS, so each balloon is resized and the OnLoad script is
                // rebuilt.
                SetSizeOfMessages();
            }

            // The colour helpers read colours straight from _config, not from these cached fields.
            // Each field therefore serves only to detect the change, and a detected change
            // triggers a recolour of every balloon.
            if (_leftballoonColor != _config.DisplayConfig.LeftBalloonColor)
            {
                _leftballoonColor = _config.DisplayConfig.LeftBalloonColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatballoonBG(item);
                    }
                }
            }

            if (_rightballoonColor != _config.DisplayConfig.RightBalloonColor)
            {
                lock (SYNC)
                {
                    _rightballoonColor = _config.DisplayConfig.RightBalloonColor;
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatballoonBG(item);
                    }
                }
            }

            if (_highlightColor != _config.DisplayConfig.HighlightColor)
            {
                _highlightColor = _config.DisplayConfig.HighlightColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatballoonBG(item);
                    }
                }
            }

            // The sender address colour lives on each balloon's header, so it is set and refreshed
            // per message.
            if (_phoneNumberFontColor != _config.DisplayConfig.SenderAddressFontColor)
            {
                _phoneNumberFontColor = _config.DisplayConfig.SenderAddressFontColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        item.Header.Color = _phoneNumberFontColor;
                        item.Header.Refresh();
                    }
                }
            }

            if (_leftballoonFontColor != _config.DisplayConfig.LeftBalloonFontColor)
            {
                _leftballoonFontColor = _config.DisplayConfig.LeftBalloonFontColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatBalloonFontColor(item);
                    }
                }
            }

            if (_rightballoonFontColor != _config.DisplayConfig.RightBalloonFontColor)
            {
                _rightballoonFontColor = _config.DisplayConfig.RightBalloonFontColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatBalloonFontColor(item);
                    }
                }
            }

            if (_highlightedFontColor != _config.DisplayConfig.HighlightedFontColor)
            {
                _highlightedFontColor = _config.DisplayConfig.HighlightedFontColor;
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        setChatBalloonFontColor(item);
                    }
                }
            }

            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug, "Display update");
        }

        /// <summary>
        /// Returns the text unchanged when the policy is Display, and an empty string when a word
        /// matches under DoNotDisplay. Otherwise it returns the text with each match masked. Each
        /// forbidden word is used as a case-insensitive regular-expression pattern, so regex
        /// characters in a word take effect as regex syntax.
        /// </summary>
        private string ForbiddenWordModeration(string message)
        {
            if (_config.ModerationConfig.ForbiddenWordsPolicy != OzConf_SMSWallModeration.ForbiddenWordPolicy.Display)
            {
                lock (SYNC)
                {
                    foreach (string word in _forbiddenWords)
                    {
                        if (Regex.IsMatch(message, word, RegexOptions.IgnoreCase))
                        {
                            if (_config.ModerationConfig.ForbiddenWordsPolicy == OzConf_SMSWallModeration.ForbiddenWordPolicy.Replace)
                            {
                                // The mask has the length of the pattern string, not of the
                                // matched text. Example: the word "bad" in "This is BAD" becomes
                                // "This is ***". Later words are tested against the already masked
                                // text.
                                string replacement = String.Concat(System.Linq.Enumerable.Repeat("*", word.Length));
                                message = Regex.Replace(message, word, replacement, RegexOptions.IgnoreCase);
                            }
                            if (_config.ModerationConfig.ForbiddenWordsPolicy == OzConf_SMSWallModeration.ForbiddenWordPolicy.DoNotDisplay)
                            {
                                OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug,
                                    "Message ignored because it's contains forbiddenword(s)");
                                // InitDisplayMessage treats the empty string as "do not show" and
                                // returns null for it.
                                return string.Empty;
                            }
                        }
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Sets the background image.
        /// </summary>
        private void SetBackground()
        {
            // Exceptions from the path and URI handling are caught and ignored, so no exception
            // leaves this method.
            try
            {
                // Acts only when a background is configured, its path is non-empty and the path
                // differs from the last applied _backgroundImage.
                if (_config.DisplayConfig.Background != null && _backgroundImage != _config.DisplayConfig.Background.ImagePath && !string.IsNullOrEmpty(_config.DisplayConfig.Background.ImagePath))
                {
                    // For items listed as protected, the path is used as the URL as is and the
                    // logo is shown. Resetting _backgroundImage to empty means the next call
                    // applies this background again.
                    if (OzBackgroundManager.Instance.ConstraintProtectedItems.ProtectedItems.ContainsKey(_config.DisplayConfig.Background.ID))
                    {
                        CSS.Background.Image = "url('" + _config.DisplayConfig.Background.ImagePath + "')";
                        CSSUpdate();
                        _backgroundImage = string.Empty;
                        _logo.Visibility = OzVisibility.Visible;
                    }
                    else
                    {
                        _backgroundImage = _config.DisplayConfig.Background.ImagePath;
                        string imagePath = _backgroundImage;
                        // A rooted path is made relative to ZenbeNex.DataDir and unescaped.
                        // Example: data directory C:\data and image C:\data\img\bg.png give
                        // img/bg.png, which becomes url('/img/bg.png').
                        if (Path.IsPathRooted(_backgroundImage))
                        {
                            Uri path1 = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                            Uri path2 = new Uri(_backgroundImage);
                            imagePath = Uri.UnescapeDataString(path1.MakeRelativeUri(path2).ToString());
                        }

                        CSS.Background.Image = "url('/" + imagePath + "')";
                        CSSUpdate();
                        // The logo is hidden while a custom background is in use.
                        _logo.Visibility = OzVisibility.Hidden;
                    }
                    Refresh();
                }

            }
            catch
            {
            }
        }

        private void UpdateMessageDisplay()
        {
            // In List mode every balloon points left. In the other mode the side alternates by
            // index: even indexes go left, odd indexes go right.
            if (_config.DisplayConfig.DispMode == OzConf_SMSWallDisplay.DisplayMode.List)
            {
                lock (SYNC)
                {
                    foreach (OzGPC_DisplayMessage item in _messagesList)
                    {
                        item.RefreshBallon(OzGPC_ChatBalloon.ArrowDirection.Left, _config.ModerationConfig.DisplaySenderAddress);
                        setChatballoonBG(item);
                        setChatBalloonFontColor(item);
                    }
                }

            }
            else
            {
                lock (SYNC)
                {
                    for (int i = 0; i < _messagesList.Count; i++)
                    {
                        OzGPC_DisplayMessage item = _messagesList[i] as OzGPC_DisplayMessage;
                        if (i % 2 == 1)
                        {
                            //jobbra list
                            item.RefreshBallon(OzGPC_ChatBalloon.ArrowDirection.Right, _config.ModerationConfig.DisplaySenderAddress);
                        }
                        else
                        {
                            //balra lista
                            item.RefreshBallon(OzGPC_ChatBalloon.ArrowDirection.Left, _config.ModerationConfig.DisplaySenderAddress);
                        }

                        setChatballoonBG(item);
                        setChatBalloonFontColor(item);
                    }
                }
            }
            // One refresh of the list after the lock covers every balloon that changed.
            _messagesList.Refresh();
        }

        private void setChatBalloonFontColor(OzGPC_DisplayMessage message)
        {
            // The balloon content is expected to be an OzGPC_Label. Word wrap is set to Normal on
            // every call before the colour is chosen.
            OzGPC_Label label = message.ChatBalloon.Content as OzGPC_Label;
            label.CSS.Text.WordWrap = Ozeki.TextWordWrap.Normal;
            label.CSSUpdate();

            //Highlighted color
            if (message.Sms.IsHighlighted)
            {
                // A highlighted message uses the highlighted font colour no matmatter which side
                // its balloon is on.
                label.Color = _config.DisplayConfig.HighlightedFontColor;
            }
            else
            {
                label.Color = getFontColor4direction(message.ChatBalloon.ChatStyle);
            }
        }

        private OzColor getFontColor4direction(OzGPC_ChatBalloon.ArrowDirection direction)
        {
            switch (direction)
            {
                case OzGPC_ChatBalloon.ArrowDirection.Left:
                    //balra list
                    return _config.DisplayConfig.LeftBalloonFontColor;
                case OzGPC_ChatBalloon.ArrowDirection.Right:
                    //jobbra lista
                    return _config.DisplayConfig.RightBalloonFontColor;
                default:
                    // Any side other than Left or Right falls back to black text.
                    return OzColor.Black;
            }
        }

        /// <summary>
        /// Mirrors setChatBalloonFontColor for the background: the highlight colour wins, otherwise
        /// the colour is chosen by side.
        /// </summary>
        private void setChatballoonBG(OzGPC_DisplayMessage message)
        {
            //Highlighted color
            if (message.Sms.IsHighlighted)
            {
                message.ChatBalloon.Background = getBgColor4highlighting();
            }
            else
            {
                message.ChatBalloon.Background = getBgColor4direction(message.ChatBalloon.ChatStyle);
            }
        }

        /// <summary>
        /// Builds a CSS rgb() string from the R, G and B parts only. Example: R=255, G=200, B=0
        /// gives "rgb(255,200,0)". Sides other than Left or Right get black.
        /// </summary>
        private string getBgColor4direction(OzGPC_ChatBalloon.ArrowDirection direction)
        {
            switch (direction)
            {
                case OzGPC_ChatBalloon.ArrowDirection.Left:
                    //balra lista
                    return "rgb(" + _config.DisplayConfig.LeftBalloonColor.R + "," + _config.DisplayConfig.LeftBalloonColor.G + "," + _config.DisplayConfig.LeftBalloonColor.B + ")";
                case OzGPC_ChatBalloon.ArrowDirection.Right:
                    //jobbra lista
                    return "rgb(" + _config.DisplayConfig.RightBalloonColor.R + ","
                        + _config.DisplayConfig.RightBalloonColor.G + "," + _config.DisplayConfig.RightBalloonColor.B + ")";
                default:
                    return ("rgb(0,0,0)");
            }
        }

        private string getBgColor4highlighting()
        {
            return "rgb(" + _config.DisplayConfig.HighlightColor.R + ","
                + _config.DisplayConfig.HighlightColor.G + "," + _config.DisplayConfig.HighlightColor.B + ")";
        }

        /// <summary>
        /// Clears the messages.
        /// </summary>
        public void ClearMessages()
        {
            // Every shown SMS is marked not visible before the list is cleared; iterating
            // ItemsCopy keeps that loop apart from the list that Clear then empties.
            _messagesList.ItemsCopy.ForEach(x => (x as OzGPC_DisplayMessage).Sms.IsVisibleOnGui = false);
            _messagesList.Clear(false);
            _messagesList.Refresh();
        }

        private OzGPC_DisplayMessage InitDisplayMessage(OzWallSmsMessage sms)
        {
            // _usingemoji is shared with ReplaceMessage's change check. A trial message sets it to
            // false, and it stays false until the next message or a configuration change.
            _usingemoji = _config.DisplayConfig.UsingEmojis;
            string messageText = string.Empty;
            // Trial messages skip forbidden-word moderation and always show without emojis.
            if (sms.IsTrial)
            {
                _usingemoji = false;
                messageText = sms.MessageText;
            }
            else
            {
                messageText = ForbiddenWordModeration(sms.MessageText);
            }

            // An empty result, whether from moderation or from an empty SMS, stops here: the
            // method returns null before any balloon is removed.
            if (messageText == string.Empty)
            {
                return null;
            }

            OzGPC_DisplayMessage msg = null;
            if (_config.DisplayConfig.DispMode == OzConf_SMSWallDisplay.DisplayMode.Dialog)
            {
                lock (SYNC)
                {
                    // In Dialog mode the new balloon takes the side opposite to the last balloon
                    // in the list. The first balloon goes left.
                    if (_messagesList.Count > 0)
                    {
                        switch ((_messagesList[_messagesList.Count - 1] as OzGPC_DisplayMessage).ChatBalloon.ChatStyle)
                        {
                            case OzGPC_ChatBalloon.ArrowDirection.Left:
                                msg = new OzGPC_DisplayMessage(sms, messageText, OzGPC_ChatBalloon.ArrowDirection.Right, _usingemoji);
                                break;
                            case OzGPC_ChatBalloon.ArrowDirection.Right:
                                msg = new OzGPC_DisplayMessage(sms, messageText, OzGPC_ChatBalloon.ArrowDirection.Left, _usingemoji);
                                break;
                        }
                    }
                    else
                    {
                        msg = new OzGPC_DisplayMessage(sms, messageText, OzGPC_ChatBalloon.ArrowDirection.Left, _usingemoji);
                    }
                }
            }
            else
            {
                msg = new OzGPC_DisplayMessage(sms, messageText, OzGPC_ChatBalloon.ArrowDirection.Left, _usingemoji);
            }

            if (msg != null)
            {
                // Grid display, 95% width and static position are set on every new balloon before
                // it is added to the list.
                msg.CSS.Box.Display = Ozeki.BoxDisplay.Grid;
                msg.CSS.Box.Width = "95%";
                msg.CSS.Box.Position = Ozeki.BoxPosition.Static;
                msg.CSSUpdate();

                msg.Header.Color = _config.DisplayConfig.SenderAddressFontColor;

                if (!_config.ModerationConfig.DisplaySenderAddress)
                {
                    // The sender header is still built but hidden when the configuration does not
                    // show sender addresses.
                    msg.Header.Visibility = OzVisibility.Hidden;
                }
            }            

            //delete unnecessary messages
            lock (SYNC)
            {
                // Trimming happens before the new balloon is added, and it always leaves room for
                // one more. Example: NumberOfSMS 5 and 5 balloons give removeCount 0, the loop
                // runs once and 4 remain. With 7 balloons, removeCount is 2, three are removed and
                // 4 remain.
                if (_messagesList.Count >= _config.DisplayConfig.NumberOfSMS)
                {
                    int removeCount = _messagesList.Count - _config.DisplayConfig.NumberOfSMS;
                    for (int i = 0; i <= removeCount; i++)
                    {
                        (_messagesList[0] as OzGPC_DisplayMessage).Sms.IsVisibleOnGui = false;
                        // The oldest element is removed from the pages open in browsers by script,
                        // and also removed from the list on the server.
                        _messagesList.ExecuteInAllBrowsers($"document.getElementById('{_messagesList[0].ID}').remove();");
                        _messagesList.Remove(_messagesList[0], true);
                    }
                }
            }

            // Colours are applied last because they depend on the side chosen above.
            setChatballoonBG(msg);
            setChatBalloonFontColor(msg);
            return msg;
        }

        /// <summary>
        /// Adds the welcome message.
        /// </summary>
        /// <param name="sms">The SMS</param>
        public void AddWelcomeMessage(OzWallSmsMessage sms)
        {
            // Unlike AddMessage, a welcome message is neither marked visible nor written back
            // through the message manager. It is always added without animation, followed by a
            // full refresh.
            OzGPC_DisplayMessage msg = InitDisplayMessage(sms);
            if (msg == null)
            {
                return;
            }

            _messagesList.Add(msg);
            SetSizeOfMessages();
            _messagesList.Refresh();
            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug, $"Welcome message posted to display ('{sms.MessageText}')");
        }

        /// <summary>
        /// Adds the message to the display.
        /// </summary>
        /// <param name="sms">The SMS</param>
        public void AddMessage(OzWallSmsMessage sms)
        {
            OzGPC_DisplayMessage msg = InitDisplayMessage(sms);
            if (msg == null)
            {
                return;
            }          

            // The SMS is marked visible and handed to OzWallSmsMessageManager.MasterUpdate, so the
            // change is recorded outside this page.
            sms.IsVisibleOnGui = true;
            OzWallSmsMessageManager.Instance.MasterUpdate(sms, false);
            msg.SetSizeOfMessages(_config.DisplayConfig.NumberOfSMS);

            // Without animation, the list is simply refreshed.
            if (_config.DisplayConfig.Animation == OzConf_SMSWallDisplay.DisplayMessageAnimation.None)
            {
                _messagesList.Add(msg);
                _messagesList.Refresh();
            }
            else
            {
                // With animation, the balloon is added on the server and its HTML-encoded markup
                // is sent to every browser through AppendToDisplay. The call passes the list ID,
                // the balloon ID, the animation name, the side and the header ID, and the list is
                // not refreshed.
                _messagesList.Add(msg);
                string htmlMsg = OzHttpUtility.HtmlEncode(msg.GetHTML(null));
                string cmd = " AppendToDisplay('" + _messagesList.ID + "', '" + htmlMsg + "', '"
                    + msg.ChatBalloon.ID + "',  '" + _config.DisplayConfig.Animation.ToString() + "', '"
                    + msg.ChatBalloon.ChatStyle.ToString() + "', '" + msg.Header.ID + "'); ";

                ExecuteInAllBrowsers(cmd);
            }

            // Rebuilds OnLoad so the sizing script also covers the new balloon.
            SetSizeOfMessages();
            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, Ozeki.LogLevel.Debug, $"Message posted to display ('{msg.ChatBalloon.Content}')");
        }

        private void ReplaceMessage()
        {
            // Runs only when the configured emoji setting differs from _usingemoji. Each balloon
            // then redraws its content with the new setting.
            if (_usingemoji != _config.DisplayConfig.UsingEmojis)
            {
                _usingemoji = _config.DisplayConfig.UsingEmojis;

                lock (SYNC)
                {
                    foreach (OzGPC item in _messagesList)
                    {
                        (item as OzGPC_DisplayMessage).Update(_usingemoji);
                    }
                }
            }
        }

        private void SetPhoneNumber(string number)
        {

            // Each header property is compared with its cached copy and applied only when it
            // changed. An existing label is updated in place; if there is no header container,
            // only the cache changes.
            if (_headerText != _config.DisplayConfig.HeaderText)
            {
                _headerText = _config.DisplayConfig.HeaderText;
                if (_headerLabel != null)
                {
                    _headerLabel.Text = _headerText;
                    _headerLabel.Refresh();
                }
            }

            if (_headerFontColor != _config.DisplayConfig.HeaderFontColor)
            {
                _headerFontColor = _config.DisplayConfig.HeaderFontColor;
                if (_headerLabel != null)
                {
                    _headerLabel.Color = _config.DisplayConfig.HeaderFontColor;
                    _headerLabel.Refresh();
                }
            }

            if (_headerFontSize != _config.DisplayConfig.HeaderFontSize)
            {
                _headerFontSize = _config.DisplayConfig.HeaderFontSize;
                if (_headerLabel != null)
                {
                    _headerLabel.CSS.Text.FontSize = _config.DisplayConfig.HeaderFontSize + "px";
                    _headerLabel.RefreshStyle();
                }
            }

            // A mode change moves the header container within _display. Top modes insert it at
            // index 0 and bottom modes add it at the end. Moving between top and bottom replaces
            // the container, while a left/right change on the same side only changes alignment.
            if (_numberMode != _config.DisplayConfig.PhoneNumberDispMode)
            {
                OzConf_SMSWallDisplay.PhoneNumberDisplayMode oldMode = _numberMode;
                _numberMode = _config.DisplayConfig.PhoneNumberDispMode;

                switch (_numberMode)
                {
                    case OzConf_SMSWallDisplay.PhoneNumberDisplayMode.DoNotDisplay:
                        // The position of the container to remove follows from the old mode: index
                        // 0 after a top mode, otherwise the last index.
                        if (_display.Count > 1)
                        {
                            if (oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopLeft
                                || oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopRight)
                            {
                                _display.RemoveAt(0);
                            }
                            else
                            {
                                _display.RemoveAt(_display.Count - 1);
                            }
                        }
                        break;
                    case OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopLeft:
                        if (_display.Count > 1)
                        {
                            if (oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomLeft || oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomRight)
                            {
                                // Example: BottomRight to TopLeft. The bottom container is removed
                                // and a new left-aligned one is inserted first, so _display
                                // becomes [header, messages].
                                _display.RemoveAt(_display.Count - 1);
                                _display.Insert(0, CreateNumberContainer(number, true), "auto", "auto");
                            }
                            else
                            {
                                _display[0].CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_Start;
                                _display[0].CSSUpdate();
                            }
                        }
                        else
                        {
                            _display.Insert(0, CreateNumberContainer(number, true), "auto", "auto");
                        }
                        break;
                    case OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopRight:
                        if (_display.Count > 1)
                        {
                            if (oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomLeft || oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomRight)
                            {
                                _display.RemoveAt(_display.Count - 1);
                                _display.Insert(0, CreateNumberContainer(number, false), "auto", "auto");
                            }
                            else                            {
                                _display[0].CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_End;
                                _display[0].CSSUpdate();
                            }
                        }
                        else
                        {
                            _display.Insert(0, CreateNumberContainer(number, false), "auto", "auto");
                        }
                        break;
                    case OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomLeft:
                        if (_display.Count > 1)
                        {
                            if (oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopLeft || oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopRight)
                            {
                                // Example: TopLeft to BottomRight. Index 0 is removed and a new
                                // right-aligned container is added, so _display becomes [messages,
                                // header].
                                _display.RemoveAt(0);
                                _display.Add(CreateNumberContainer(number, true));
                            }
                            else                            {
                                _display[_display.Count - 1].CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_Start;
                                _display[_display.Count - 1].CSSUpdate();
                            }
                        }
                        else
                        {
                            _display.Add(CreateNumberContainer(number, true));
                        }
                        break;
                    case OzConf_SMSWallDisplay.PhoneNumberDisplayMode.BottomRight:
                        if (_display.Count > 1)
                        {
                            if (oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopLeft || oldMode == OzConf_SMSWallDisplay.PhoneNumberDisplayMode.TopRight)
                            {
                                _display.RemoveAt(0);
                                _display.Add(CreateNumberContainer(number, false));
                            }
                            else                            {
                                _display[_display.Count - 1].CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_End;
                                _display[_display.Count - 1].CSSUpdate();
                            }
                        }
                        else
                        {
                            _display.Add(CreateNumberContainer(number, false));
                        }
                        break;
                }
                // One refresh of _display covers every structural or alignment change made above.
                _display.Refresh();
            }
        }

        private OzGPC_List CreateNumberContainer(string text, bool left)
        {
            OzGPC_List cont = new OzGPC_List();
            // Replaces _headerLabel, so later header updates in SetPhoneNumber target the label in
            // this new container.
            _headerLabel = new OzGPC_Label(text);
            _headerLabel.Class = _headerLabel.Class + " noSelect";
            // Font size is written in pixels. Example: HeaderFontSize 32 gives "32px".
            _headerLabel.CSS.Text.FontSize = _config.DisplayConfig.HeaderFontSize + "px";
            _headerLabel.CSSUpdate();
            _headerLabel.Color = _config.DisplayConfig.HeaderFontColor;
            cont.CSS.Box.Width = "100%";
            cont.Add(_headerLabel);
            // left aligns the label to the start of the container (Flex_Start), otherwise to the
            // end (Flex_End).
            if (left)
            {
                cont.CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_Start;
            }
            else
            {
                cont.CSS.Box.AlignItems = Ozeki.BoxAlignItems.Flex_End;
            }
            cont.CSSUpdate();
            return cont;
        }

        /// <summary>
        /// <see cref="OzBase.Dispose"/>
        /// </summary>
        public override void Dispose()
        {

            // A quick check without the lock, repeated after the lock is taken. A call that waited
            // on the lock then sees the state left by the call that held it.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {

                if (IsDisposed)
                {
                    return;
                }

                // Detaches each of the five handlers the constructor attached. Otherwise the
                // managers' events would keep referencing this page and calling its handlers after
                // disposal.
                OzSMSWallConfigManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
                OzWallSmsMessageManager.Instance.OnIgnoreMessage -= SmsMessageManager_OnIgnore;
                OzWallSmsMessageManager.Instance.OnItemDeleted -= SmsMessageManager_OnItemDeleted;
                OzIgnoreListManager.Instance.OnUserAddedToIgnoreList -= IgnoreList_OnUserIgnored;
                OzForbiddenWordsManager.Instance.OnItemCountChanged -= ForbiddenWords_OnItemCountChanged;

                base.Dispose();
            }
        }

        /// <summary>
        /// Resizes every balloon for NumberOfSMS and builds a script that browsers run on load,
        /// replacing any earlier script. Example: with two balloons it produces CalcHeaderResize
        /// and CalcFontResize calls for each, then SubscribeToFullScreen for the list.
        /// </summary>
        private void SetSizeOfMessages()
        {
            string cmd = string.Empty;
            lock (SYNC)
            {
                foreach (OzGPC item in _messagesList)
                {
                    OzGPC_DisplayMessage msg = item as OzGPC_DisplayMessage;
                    msg.SetSizeOfMessages(_config.DisplayConfig.NumberOfSMS);
                    cmd = cmd + "CalcHeaderResize('" + msg.Header.ID + "'); CalcFontResize('" + msg.ChatBalloon.Content.ID + "'); ";
                }
                cmd = cmd + "SubscribeToFullScreen('" + _messagesList.ID + "');";
            }
            // The script is stored as the list's OnLoad after the lock is released. An empty list
            // still gets the full-screen subscription.
            _messagesList.OnLoad = cmd;
        }
    }
}

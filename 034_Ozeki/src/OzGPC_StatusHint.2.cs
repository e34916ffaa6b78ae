/*
 * Popup list control, hidden by default, that shows status hint items next to the tray icon, with
 * a close mark and a triangle element. ShowHint appends one item per message, subscribes to each
 * item's selection, makes the box visible and restarts a 10‑second one-shot timer. Selecting an
 * item, clicking close or the timer running out all end in HideAndClear. HideAndClear hides the
 * box, unsubscribes from the items and clears the body list. Dispose stops the timer, detaches the
 * close handler and clears the list before base disposal.
 */
using System.Timers;

namespace Ozeki
{
    public class OzGPC_StatusHint : OzGPC_List
    {
        private OzGPC_Label _closeIcon;
        private OzGPC_List _bodyList;
        /// <summary>
        /// One-shot 10000 ms timer. With no SynchronizingObject, System.Timers.Timer raises Elapsed
        /// on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer _hintShowTimer;

        public event System.EventHandler<OzAjaxUpdateArgsWithTrayStatusHint> OnHintItemSelected;

        #region Methods

        private void Hint_OnHintItemSelected(object sender, OzAjaxUpdateArgsWithTrayStatusHint e)
        {
            // Listeners are notified before the click action runs and before the items are
            // cleared.
            OnHintItemSelected.Raise(this, e);
            // ItemClickAction is optional; a hint without one only closes the popup.
            if (e.StatusHint.ItemClickAction != null)
            {
                e.StatusHint.ItemClickAction(e.EventArgs);
            }

            HideAndClear();
        }

        private void HideAndClear()
        {
            CSS.Box.Display = BoxDisplay.None;
            RefreshStyle();

            // Handlers are detached before Clear, so discarded items keep no link back to this
            // control.
            UnsubFromHints();

            //hide the hints
            _bodyList.Clear(true);
            _bodyList.Refresh();
        }

        private void UnsubFromHints()
        {
            foreach (var item in _bodyList.ItemsCopy)
            {
                // The type test skips any child that is not a hint item.
                if (item is OzGPC_StatusHintItem hintItem)
                {
                    hintItem.OnHintItemSelected -= Hint_OnHintItemSelected;
                }
            }
        }

        private void Close_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            HideAndClear();
        }

        public void ShowHint(params OzTrayStatusHint[] messages)
        {
            // Items accumulate until the next hide. Example: two messages, then one more within 10
            // seconds, gives three items, and the box stays up 10 seconds after the last call.
            foreach (var msg in messages)
            {
                var item = new OzGPC_StatusHintItem(msg);
                item.OnHintItemSelected += Hint_OnHintItemSelected;
                _bodyList.Add(item);
            }
            CSS.Box.Display = BoxDisplay.Block;
            RefreshStyle();

            _bodyList.Refresh();

            // Stop followed by Start restarts the countdown from the full interval.
            _hintShowTimer.Stop();
            _hintShowTimer.Start();
        }

        private void CreateTimer()
        {
            _hintShowTimer = new System.Timers.Timer(10000)
            {
                AutoReset = false,
            };
            _hintShowTimer.Elapsed += _hintShowTimer_Elapsed;
        }

        private void _hintShowTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            HideAndClear();
        }

        private void disposeHintTimer()
        {
            if (_hintShowTimer == null)
            {
                return;
            }

            // The handler is detached before disposal, so a pending tick cannot call HideAndClear
            // on a torn-down control.
            _hintShowTimer.Elapsed -= _hintShowTimer_Elapsed;
            _hintShowTimer.Stop();
            _hintShowTimer.Dispose();
            _hintShowTimer = null;
        }


        #endregion

        #region Overrides

        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            System.Collections.Generic.List<OzHtmlHead> headElements = base.HeadElements();

            headElements.Add(new OzHtmlHead_CSS("StatusHint.css"));

            return headElements;
        }

        #endregion

        #region Constructor

        public OzGPC_StatusHint()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";

            AddClass("StatusHint");

            // Starts hidden; ShowHint switches Display to Block.
            CSS.Box.Display = BoxDisplay.None;
            CSSUpdate();

            // CreateTimer must run before any ShowHint call, because ShowHint uses _hintShowTimer
            // without a null check.
            CreateBody();
            CreateTriangle();
            CreateTimer();


        }

        private void CreateBody()
        {
            _bodyList = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0",
            };


            // Content mode is Html, so the entity is rendered as a symbol rather than as literal
            // text.
            _closeIcon = new OzGPC_Label(@"&#10006;", OzGPC_Label.ContentMode.Html);
            _closeIcon.AddClass("StatusHintClose");
            _closeIcon.JS.Script.InitScript(OzScriptType.OnClick);
            _closeIcon.JS.OnClick += Close_OnClick;

            Add(_closeIcon);

            // The body takes the full width, and its height follows its content.
            Add(_bodyList, "100%", "auto");
        }

        private void CreateTriangle()
        {
            var element = new OzGPC_Container();
            element.AddClass("StatusHintTriangle");
            Add(element);
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // The IsDisposed check is repeated under SYNC so that two concurrent Dispose calls
            // release the resources only once.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                disposeHintTimer();

                if (_closeIcon != null)
                {
                    if (_closeIcon.JS != null)
                    {
                        _closeIcon.JS.OnClick -= Close_OnClick;
                    }
                    _closeIcon.Dispose();
                    _closeIcon = null;
                }

                if (_bodyList != null)
                {
                    // Clearing before disposal detaches every item's selection handler.
                    HideAndClear();

                    _bodyList.Dispose();
                    _bodyList = null;
                }

                base.Dispose();
            }
        }

        #endregion
    }
}

/*
 * Popup control that shows a stack of status hint items beside the tray icon. It starts hidden;
 * each ShowHint call appends items, makes the popup visible and restarts a 10-second one-shot
 * timer. The popup hides and empties itself when the timer fires, when the close mark is clicked,
 * or when any item is selected. Selection also forwards the event and runs that hint's click
 * action.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace Ozeki
{
    public class OzGPC_StatusHint : OzGPC_List
    {
        private OzGPC_Label _closeIcon;
        private OzGPC_List _bodyList;
        private Timer _hintShowTimer;

        public event EventHandler<OzAjaxUpdateArgsWithTrayStatusHint> OnHintItemSelected;

        public OzGPC_StatusHint()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            AddClass("StatusHint");
            CSS.Box.Display = BoxDisplay.None;
            CSSUpdate();
            CreateBody();
            CreateTriangle();
            CreateTimer();
        }

        /// <summary>
        /// Items add to those already shown, so two calls within 10 seconds show both sets until 10
        /// seconds after the later call.
        /// </summary>
        public void ShowHint(params OzTrayStatusHint[] messages)
        {
            foreach (OzTrayStatusHint message in messages)
            {
                OzGPC_StatusHintItem item = new OzGPC_StatusHintItem(message);
                item.OnHintItemSelected += Hint_OnHintItemSelected;
                _bodyList.Add(item);
            }
            CSS.Box.Display = BoxDisplay.Block;
            RefreshStyle();
            _bodyList.Refresh();
            // Stop then Start restarts the countdown from the full 10 seconds instead of keeping
            // the earlier deadline.
            _hintShowTimer.Stop();
            _hintShowTimer.Start();
        }

        private void HideAndClear()
        {
            CSS.Box.Display = BoxDisplay.None;
            RefreshStyle();
            // Handlers are detached before the list is cleared, so removed items keep no link back
            // to this popup.
            UnsubFromHints();
            _bodyList.Clear(true);
            _bodyList.Refresh();
        }

        private void UnsubFromHints()
        {
            foreach (OzGPC control in _bodyList.ItemsCopy)
            {
                OzGPC_StatusHintItem item = control as OzGPC_StatusHintItem;
                if (item != null)
                    item.OnHintItemSelected -= Hint_OnHintItemSelected;
            }
        }

        private void Close_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            HideAndClear();
        }

        private void CreateTimer()
        {
            // AutoReset false makes the timer fire once per Start; its Elapsed handler runs on a
            // thread-pool thread, not on the caller's thread.
            _hintShowTimer = new Timer(10000d) { AutoReset = false };
            _hintShowTimer.Elapsed += _hintShowTimer_Elapsed;
        }

        private void _hintShowTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            HideAndClear();
        }

        private void disposeHintTimer()
        {
            if (_hintShowTimer == null)
                return;

            _hintShowTimer.Elapsed -= _hintShowTimer_Elapsed;
            _hintShowTimer.Stop();
            _hintShowTimer.Dispose();
            _hintShowTimer = null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // Checked again under the lock so two concurrent Dispose calls release the parts only
            // once.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // The timer is stopped and released before the close icon and body list are torn
                // down.
                disposeHintTimer();

                if (_closeIcon != null)
                {
                    if (_closeIcon.JS != null)
                        _closeIcon.JS.OnClick -= Close_OnClick;
                    _closeIcon.Dispose();
                    _closeIcon = null;
                }

                if (_bodyList != null)
                {
                    // Hides the popup and unsubscribes the items before the body list itself is
                    // disposed.
                    HideAndClear();
                    _bodyList.Dispose();
                    _bodyList = null;
                }

                base.Dispose();
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("StatusHint.css"));
            return elements;
        }

        private void CreateBody()
        {
            _bodyList = new OzGPC_List { Orientation = OzListItemType.Vertical, ItemDistance = "0" };
            _closeIcon = new OzGPC_Label("&#10006;");
            _closeIcon.AddClass("StatusHintClose");
            _closeIcon.JS.Script.InitScript(OzScriptType.Clickable, null);
            _closeIcon.JS.OnClick += Close_OnClick;
            Add(_closeIcon);
            // The close mark goes in before the body; the constructor adds the triangle after
            // both.
            Add(_bodyList, "100%", "auto");
        }

        private void CreateTriangle()
        {
            OzGPC_Container triangle = new OzGPC_Container();
            triangle.AddClass("StatusHintTriangle");
            Add(triangle);
        }

        private void Hint_OnHintItemSelected(object sender, OzAjaxUpdateArgsWithTrayStatusHint e)
        {
            OnHintItemSelected.Raise(this, e, null);
            // The selection is forwarded first, then the hint's own action runs with the click
            // details, and finally every item is hidden, not only the clicked one.
            if (e.StatusHint.ItemClickAction != null)
                e.StatusHint.ItemClickAction(e.EventArgs);
            HideAndClear();
        }
    }
}

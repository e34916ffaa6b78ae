/*
 * A horizontal list showing a caption followed by a count label for a group of queues, where the
 * first queue is the primary one. The count text is rebuilt before every full render and before
 * every ajax update check. The count label is redrawn only when that text actually changes. For an
 * outbox, or for a queue named "In", a red "+n" is appended, with n read from the manager's
 * StoredForlaterOut or StoredForlaterIn.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_QueueGroupNameLabel : OzGPC_List
    {
        List<OzQueue> QS;
        OzGPC_Label _countLabel;
        /// <summary>
        /// The last computed count text, compared with each new text so that unchanged counts cause
        /// no redraw.
        /// </summary>
        string _count;

        public OzGPC_QueueGroupNameLabel(OzGPC labelText, params OzQueue[] qs)
            : base()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            Add(labelText);
            _countLabel = new OzGPC_Label();
            Add(_countLabel);
            QS = new List<OzQueue>();
            foreach (var q in qs)
            {
                QS.Add(q);
            }
            refreshLabel();
        }

        public override void IndexB(OzHttpRequestParams request)
        {
            refreshLabel();
            base.IndexB(request);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            refreshLabel();
            base.IndexAjax_UpdateIfNeeded(request);
        }

        private void refreshLabel()
        {
            int fullSum = 0;
            string s;
            foreach (var q in QS)
            {
                fullSum += q.Count;
            }

            // Example: counts 3 and 0 give "(3)", because the first queue holds the whole sum,
            // while counts 3 and 2 give "(3/5)". QS[0] is read here, so at least one queue must be
            // passed to the constructor.
            if (QS.Count == 1 || QS[0].Count == fullSum)
            {
                s = "(" + QS[0].Count + ")";
            }
            else
            {
                s = "(" + QS[0].Count + "/" + fullSum + ")";
            }

            if (QS[0] is OzQueueOutbox)
            {
                var futureInOutbox = QS[0].Qm.C.Msg.StoredForlaterOut;
                if (futureInOutbox > 0)
                {
                    // The text is assigned to DangerousHtml below, so this markup is rendered as
                    // HTML rather than shown as literal characters.
                    s += @" <font color='red'>+" + futureInOutbox + "</font>";
                }
            }
            else if (QS[0].Name == "In")
            {
                var futureInInbox = QS[0].Qm.C.Msg.StoredForlaterIn;
                if (futureInInbox > 0)
                {
                    s += @" <font color='red'>+" + futureInInbox + "</font>";
                }
            }

            if (s == _count)
                return;

            _count = s;

            // A second check against what the label already shows, for when _count was reset but
            // the label text matches.
            if (_countLabel.DangerousHtml == _count)
                return;

            _countLabel.DangerousHtml = _count;
            _countLabel.CSSUpdate();
            _countLabel.Refresh();
        }

        /// <summary>
        /// IsDisposed is tested again inside SYNC, so two concurrent calls cannot both clear QS and
        /// dispose the base.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                QS.Clear();
                QS = null;
                base.Dispose();
            }
        }
    }
}

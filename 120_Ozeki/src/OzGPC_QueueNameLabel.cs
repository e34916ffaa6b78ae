/*
 * A label showing a fixed caption plus the queue's item count, such as "Inbox (4)". It subscribes
 * to the queue's count-changed event and redraws only when the text differs. Dispose unsubscribes
 * first, so the queue stops calling into the disposed label.
 */
using System;

namespace Ozeki
{
	public class OzGPC_QueueNameLabel : OzGPC_Label
	{
		OzQueue Q;
		string _labelText;
		string _labelTextPlusCount;

        public OzGPC_QueueNameLabel(string labelText, OzQueue q)
            : base(labelText)
        {
			_labelText = labelText;
			Q = q;
			Q.OnItemCountChanged += Q_OnItemCountChanged;
			refreshLabelText(q.Count);
        }

		private void Q_OnItemCountChanged(object sender, EventArgs e)
		{
			var c = Q.Count;
			refreshLabelText(c);
		}

		private void refreshLabelText(int c)
		{
			var n = _labelText + " (" + c + ")";
			if (n == _labelTextPlusCount)
				return;

			_labelTextPlusCount = n;

			Text = _labelTextPlusCount;

			Refresh();
		}

		override public void Dispose()
		{
			Q.OnItemCountChanged -= Q_OnItemCountChanged;
			Q = null;
			base.Dispose();
		}
	}
}

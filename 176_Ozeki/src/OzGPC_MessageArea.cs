/*
 * Builds an SMS text editor control. A horizontal row holds a label and a combo box of OzContent
 * items from the "SMS" manager, and a sized message text area sits beneath it. Choosing an item
 * copies its text into the area and refreshes it, or clears the area when the item is not a text
 * message. Parsing a posted string wraps it in a new text message. Dispose detaches and releases
 * the combo under a lock.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// <para>A message text editor with a drop down list of pre-defined SMS templates.
    /// Selecting a template loads its text into the editor.</para>
    /// </summary>
    public class OzGPC_MessageArea : OzGPC_List , IInput<OzSMSMessage_TextMessage>
	{
        /// <summary>
        /// Created in the constructor; Name reads and writes its Name.
        /// </summary>
        OzGPC_SMSE_MessageText _area = null;
        OzGPC_ComboBox4GlobalItemManager<OzContent> combo;

        public string Name { get { return _area.Name; } set { _area.Name = value; } }

        public OzSMSMessage_TextMessage Value { get; set; }

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<OzSMSMessage_TextMessage>> OnInputValueChanged;
       
        public OzGPC_MessageArea()
        {
            OzGPC_Label lb = new OzGPC_Label("Pre-defined templates:");
            lb.CSS.Text.FontWeight = OzFontWeight.Bold;
            lb.CSS.Box.Width = "160px";
            lb.CSSUpdate();

            combo = new OzGPC_ComboBox4GlobalItemManager<OzContent>("SMS", "Please select a template");
            combo.CSS.Box.Width = "270px";
            combo.CSSUpdate();
            // Detached again in Dispose before the combo is released.
            combo.OnInputValueChanged += Combo_OnInputValueChanged;

            OzGPC_List lst = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            lst.Add(lb);
            lst.Add(combo);

            Add(lst);


            _area = new OzGPC_SMSE_MessageText();
            _area.CSS.Box.Width = "600px";
            _area.CSS.Box.Height = "250px";
            _area.CSSUpdate();
            Add(_area);
        }

        private void Combo_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzContent> e)
        {
            // Any selection that is not an OzSMSMessage_TextMessage, including null, clears the
            // text area.
            OzSMSMessage_TextMessage content = e.Item as OzSMSMessage_TextMessage;
            if(content != null)
            {
                _area.SetValue(content.MessageText);
            }
            else
            {
                _area.SetValue(string.Empty);
            }
            // The area is refreshed on both paths, so the new or cleared text is pushed out.
            _area.Refresh();
        }

		#region IOzGPC_INPUT


		public void SetValue(object value)
		{
		}

		/// <summary>
		/// Never fails: whatever string arrives, even an empty one, becomes a new text message and
		/// the method returns true.
		/// </summary>
		public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
            OzSMSMessage_TextMessage message = new OzSMSMessage_TextMessage(from);
            to = message;
            return true;
		}




		#endregion


        public override void Dispose()
        {
            // Checked again inside the lock, so a second call that was waiting for the lock
            // returns without disposing twice.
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

                if (combo != null)
                {
                    // The handler is removed before Dispose so the released combo keeps no
                    // reference back to this control.
                    combo.OnInputValueChanged -= Combo_OnInputValueChanged;
                    combo.Dispose();
                    combo = null;
                }

                // Runs while the lock is still held, after the combo is released.
                base.Dispose();
            }
        }
    }
}

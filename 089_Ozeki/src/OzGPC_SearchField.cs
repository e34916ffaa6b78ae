/*
 * Joins a label and a text box into a search field that tracks what the user types and filters
 * records by it. The constructor stores both controls in the model and subscribes to the box's
 * input-change event. Each change copies the new text into Text, which also writes it back into
 * the box, and then raises Textchanged. GetFilteredArray reads that same Text, and Dispose removes
 * the subscription before the base disposal runs.
 */
using System;
using System.Collections.Generic;


namespace Ozeki
{
    public class OnKeyPressedArgs : EventArgs
    {
        /// <summary>
        /// Holds the field's text as it was when the change was raised.
        /// </summary>
        public string Text { get; private set; }
        public OnKeyPressedArgs(string text)
        {
            Text = text;
        }
    }

    [OzA_Model(typeof(OzGPC_SearchField_Model), "SearchField")]
    public class OzGPC_SearchField : OzGPC
    {
        /// <summary>
        /// Uses an as-cast, so this is null when the base model is not an OzGPC_SearchField_Model.
        /// </summary>
        private OzGPC_SearchField_Model Model
        {
            get { return base.Model as OzGPC_SearchField_Model; }
        }
        public event EventHandler<OnKeyPressedArgs> Textchanged;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Every assignment is pushed into the text box, so Text and the box value stay in
                // step, including the lowercasing done in GetFilteredArray.
                _text = value;
                Model.SearchBox.Value = _text;
            }
        }
        private string _text = "";

        public OzGPC_SearchField(OzGPC_Label label, OzGPC_TextBox searchBox)
        {
            Model.Label = label;
            Model.SearchBox = searchBox;
            Model.SearchBox.OnInputValueChanged += SearchBoxOnKeyUp;
        }
        /// <summary>
        /// Text is updated before the event is raised, so subscribers that read Text see the new
        /// value.
        /// </summary>
        private void SearchBoxOnKeyUp(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            Text = e.Item;
            Textchanged.Raise(this, new OnKeyPressedArgs(Text));
        }

        /// <summary>
        /// Returns the records in which at least one string contains Text, ignoring case. With Text
        /// "ab", {1:["xAbz","q"], 2:["q"]} yields only key 1. An empty Text returns the passed
        /// dictionary itself, not a copy.
        /// </summary>
        public Dictionary<int, string[]> GetFilteredArray(Dictionary<int, string[]> records)
        {
            if (Text == string.Empty) return records;
            // Lowercasing through the property changes both the stored text and the visible box
            // value.
            Text = Text.ToLower();
            Dictionary<int, string[]> matches = new Dictionary<int, string[]>();
            foreach (var record in records)
            {
                foreach (var value in record.Value)
                {
                    if (value.ToLower().Contains(Text))
                    {
                        matches.Add(record.Key, record.Value);
                        // One match is enough. The break stops the record from being added twice,
                        // which Dictionary.Add would reject.
                        break;
                    }
                }
            }
            return matches;
        }

        public override void Dispose()
        {
            // The check is repeated inside the lock so that two concurrent calls cannot both
            // detach the handler and dispose.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Model != null)
                {
                    Model.SearchBox.OnInputValueChanged -= SearchBoxOnKeyUp;
                }
                base.Dispose();
            }
        }
    }
}

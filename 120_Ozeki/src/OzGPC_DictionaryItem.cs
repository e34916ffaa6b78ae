/*
 * One horizontal row of a dictionary editor: a key-value control filled from a pair, followed by a
 * button. The two are spaced 5 pixels apart and aligned to the start of the cross axis. Dispose
 * releases both children before the list itself.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_DictionaryItem<TKey, TValue> : OzGPC_List
    {
        public OzGPC_Button PushButton;
        public OzGPC_KeyValue_CustomLabel<TKey, TValue> KeyValuePair;
        
        public OzGPC_DictionaryItem()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            this.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            this.CSSUpdate();
        }

        /// <summary>
        /// Each call appends a new key-value control and a new button, and the public fields then
        /// point only to the latest pair.
        /// </summary>
        public void SetValue(KeyValuePair<TKey, TValue> pair, OzPropertyTreeItem ex)
        {
            KeyValuePair = CreateKeyValuePair();
            KeyValuePair.SetValue(pair, ex);
            Add(KeyValuePair);
            PushButton = new OzGPC_Button();
            Add(PushButton);
        }

        /// <summary>
        /// The key and value boxes of the row.
        /// </summary>
        protected virtual OzGPC_KeyValue_CustomLabel<TKey, TValue> CreateKeyValuePair()
        {
            // Subclasses can override this to supply a different key-value control. This one is
            // built with the fixed arguments "100px", "100px" and ":".
            return new OzGPC_KeyValue_CustomLabel<TKey, TValue>("100px", "100px", ":");
        }

        public override void Dispose()
        {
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
                // Each field is set to null after disposal so that later code cannot reach a
                // disposed control through it.
                if (PushButton!=null)
                {
                    PushButton.Dispose();
                    PushButton = null;
                }
                if (KeyValuePair!=null)
                {
                    KeyValuePair.Dispose();
                    KeyValuePair = null;
                }
    
                base.Dispose();
            }
        }
    }
}

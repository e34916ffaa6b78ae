namespace Ozeki
{
    /// <summary>
    /// One row of a dictionary editor: the key and value boxes with their placeholders and the
    /// separator between them.
    /// </summary>
    public class OzGPC_KeyValuePairEditorV2<TKey, TValue> : OzGPC_DictionaryItem<TKey, TValue>
    {
        public string PlaceholderOfKey { get; set; }
        public string PlaceholderOfValue { get; set; }
        public string Separator { get; set; }

        protected override OzGPC_KeyValue_CustomLabel<TKey, TValue> CreateKeyValuePair()
        {
            var pair = new OzGPC_KeyValue_CustomLabel<TKey, TValue>("150px", "150px", Separator ?? ":");
            pair.TextBoxKey.Placeholder = PlaceholderOfKey;
            pair.TextBoxValue.Placeholder = PlaceholderOfValue;
            return pair;
        }
    }
}

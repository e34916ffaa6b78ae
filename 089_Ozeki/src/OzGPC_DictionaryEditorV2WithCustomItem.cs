namespace Ozeki
{
    /// <summary>
    /// A dictionary editor whose rows are TItem pair editors with the given placeholders and
    /// separator; Prefix names one entry (e.g. "Header").
    /// </summary>
    public class OzGPC_DictionaryEditorV2WithCustomItem<TKey, TValue, TItem> : OzGPC_Dictionary<TKey, TValue>
        where TItem : OzGPC_KeyValuePairEditorV2<TKey, TValue>, new()
    {
        public string Prefix { get; private set; }
        public string PlaceholderOfKey { get; private set; }
        public string PlaceholderOfValue { get; private set; }
        public string Separator { get; private set; }

        public OzGPC_DictionaryEditorV2WithCustomItem(string prefix, string placeholderOfKey, string placeholderOfValue, string separator)
        {
            Prefix = prefix;
            PlaceholderOfKey = placeholderOfKey;
            PlaceholderOfValue = placeholderOfValue;
            Separator = separator;
        }

        protected override OzGPC_DictionaryItem<TKey, TValue> CreateItem()
        {
            return new TItem { PlaceholderOfKey = PlaceholderOfKey, PlaceholderOfValue = PlaceholderOfValue, Separator = Separator };
        }
    }
}

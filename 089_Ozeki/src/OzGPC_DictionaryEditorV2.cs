/*
 * Dictionary editor whose rows use OzGPC_KeyValuePairEditorV2; the constructor passes all four
 * arguments unchanged to the generic base.
 */
namespace Ozeki
{
    public class OzGPC_DictionaryEditorV2<TKey, TValue> : OzGPC_DictionaryEditorV2WithCustomItem<TKey, TValue, OzGPC_KeyValuePairEditorV2<TKey, TValue>>
    {
        public OzGPC_DictionaryEditorV2(string prefix, string placeholderOfKey, string placeholderOfValue, string separator):base(prefix,placeholderOfKey, placeholderOfValue, separator)
        {
        }
    }
}

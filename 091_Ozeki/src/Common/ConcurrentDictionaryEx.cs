using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// ConcurrentDictionary with a remove that needs only the key.
    /// </summary>
    public class ConcurrentDictionaryEx<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        public bool TryRemove(TKey key)
        {
            return TryRemove(key, out _);
        }
    }
}

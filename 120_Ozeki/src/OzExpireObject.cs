using System;

namespace Ozeki
{
    /// <summary>
    /// Holds an object that expires when it is not accessed for the given time. An expired object
    /// is handed back as outdated and replaced by a new, empty one.
    /// </summary>
    public class OzExpireObject<T> where T : class, new()
    {
        private readonly object _sync = new object();
        private readonly int _timeoutInMillisec;
        private T _obj;
        private DateTime _lastAccess;

        public OzExpireObject(int timeoutInMillisec, T obj)
        {
            _timeoutInMillisec = timeoutInMillisec;
            _obj = obj;
            _lastAccess = DateTime.Now;
        }

        public T getObjectOrDefaultIfExpired(out bool outdated, out T outdatedItem)
        {
            lock (_sync)
            {
                var now = DateTime.Now;
                outdated = (now - _lastAccess).TotalMilliseconds > _timeoutInMillisec;
                outdatedItem = null;
                if (outdated)
                {
                    outdatedItem = _obj;
                    _obj = new T();
                }
                _lastAccess = now;
                return _obj;
            }
        }
    }
}

// Stand-in for the absent media SDK: the SDK's exception and dependency container, which its media
// and VoIP halves both use. (The VoIP half's folder declares the same two types; one copy is kept
// when the halves meet: this one holds the members of both.)
using System;
using System.Collections.Generic;

namespace Ozeki.Common
{
    public enum VoIPExceptionSources { General = 10000, CodecInit = 10007 }

    public class VoIPException : Exception
    {
        public VoIPException(int errorCode, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int Code => ErrorCode;

        public VoIPException(VoIPExceptionSources source, string message) : this((int)source, message)
        {
        }

        public int ErrorCode { get; private set; }
    }

    /// <summary>Makes the registered objects on request, once for a singleton.</summary>
    public class DependencyContainer
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly HashSet<Type> _singletonTypes = new HashSet<Type>();

        public void AddDependency<T>(Func<T> factory, bool singleton)
        {
            lock (_factories)
            {
                _factories[typeof(T)] = () => factory();
                _singletons.Remove(typeof(T));
                if (singleton)
                    _singletonTypes.Add(typeof(T));
                else
                    _singletonTypes.Remove(typeof(T));
            }
        }

        public T Resolve<T>()
        {
            lock (_factories)
            {
                if (_singletons.TryGetValue(typeof(T), out var made))
                    return (T)made;
                if (!_factories.TryGetValue(typeof(T), out var factory))
                    throw new InvalidOperationException("No dependency registered for " + typeof(T).Name);
                made = factory();
                if (_singletonTypes.Contains(typeof(T)))
                    _singletons[typeof(T)] = made;
                return (T)made;
            }
        }
    }
}

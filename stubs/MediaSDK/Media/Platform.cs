// Stand-in for the absent media SDK: status codes, exceptions, the dependency resolver of the SDK
// (with its own trial clock) and the licence switches its codec list reads.
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public enum StatusCode
    {
        OK = 0, OzStatusNoError = 0, FAILED = -1, NULL_PTR = -2, NativeExceptionOccured = -3, UNSUPPORTED = -4
    }
}

namespace Ozeki.Common
{
    public enum VoIPExceptionSources { General = 10000, CodecInit = 10007 }

    public class VoIPException : Exception
    {
        public VoIPException(int errorCode, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public VoIPException(VoIPExceptionSources source, string message) : this((int)source, message)
        {
        }

        public int ErrorCode { get; private set; }
    }

    public interface IOsDependentDependencyResolver
    {
        T Resolve<T>() where T : class;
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

    public interface ITrialTime
    {
        string Description { get; }
        bool IsExpired { get; }
        TimeSpan Remaining { get; }
    }

    /// <summary>The SDK's own trial clock: it runs from its creation and expires after the given minutes.</summary>
    public class TrialTime : ITrialTime
    {
        private readonly DateTime _started = DateTime.UtcNow;
        private readonly TimeSpan _duration;

        public TrialTime(int trialDurationInMinutes, string description)
        {
            _duration = TimeSpan.FromMinutes(trialDurationInMinutes);
            Description = description;
        }

        public string Description { get; private set; }
        public TimeSpan Remaining => _duration - (DateTime.UtcNow - _started) is var left && left > TimeSpan.Zero ? left : TimeSpan.Zero;
        public bool IsExpired => Remaining == TimeSpan.Zero;
    }

    public interface INativeAPI
    {
    }

    public static class NativeAPIFactory
    {
        private class NativeAPIInstance : INativeAPI
        {
        }

        public static INativeAPI Create() => new NativeAPIInstance();
    }

    /// <summary>The SDK's licence switches. No SDK licence is held here, so the licensed extras stay off.</summary>
    public class LicenseManagement
    {
        public static LicenseManagement Instance { get; } = new LicenseManagement();

        public SDKLegitimacy Legitimacy { get; } = new SDKLegitimacy();
    }

    public class SDKLegitimacy
    {
        public bool G729Enabled => false;
    }
}

namespace Ozeki.Common
{
    /// <summary>The log source the media SDK writes its own messages under.</summary>
    public static class OzSDK
    {
        public static OzLogSource LogSource { get; } = OzLogSource.Create("MediaSDK");
    }
}

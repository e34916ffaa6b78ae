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
    public interface IOsDependentDependencyResolver
    {
        T Resolve<T>() where T : class;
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

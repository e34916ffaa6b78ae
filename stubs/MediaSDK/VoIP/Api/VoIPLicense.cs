// Stand-in for the VoIP SDK's licence state (the SDK's LicenseManager is absent). No licence can be
// loaded or activated through it: the state is the trial's, so checks that want an activated SDK
// licence (CallManagerExtensions.CallFilter) keep refusing.
using System;

namespace Ozeki.Common.License
{
    public class LicenseData
    {
        public enum LicenseTypes { Trial, Activated }
    }

    public sealed class LicenseManager
    {
        private static readonly LicenseManager _instance = new LicenseManager();

        private LicenseManager() { }

        public static LicenseManager Instance { get { return _instance; } }

        public LicenseData.LicenseTypes LicenseType { get { return LicenseData.LicenseTypes.Trial; } }
    }

    public class LicenseException : Exception
    {
        public LicenseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; private set; }
    }
}

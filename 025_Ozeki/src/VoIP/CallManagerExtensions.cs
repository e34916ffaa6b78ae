/*
 * Holds swappable call-handling hooks: a call filter, an extension status checker, a transfer
 * filter and a call logger. The constructor installs a status checker that reports nothing and a
 * debug logger, while the call filter and transfer filter start as null.
 */
using Ozeki.Common;
using Ozeki.Common.License;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    class CallManagerExtensions : ICallManagerExtensions
    {
        public ICallFilter CallFilter
        {
            get
            {
                return _callFilter;
            }
            set
            {
                // Any assignment to the call filter, including null, throws LicenseException 30007
                // unless the license is Activated; reading it is never restricted.
                if (LicenseManager.Instance.LicenseType != Common.License.LicenseData.LicenseTypes.Activated)
                    throw new LicenseException(30007, "Call filter can be set only with the activated verision of the VoIP SIP SDK.");
                _callFilter = value;
            }
        }

        public IExtensionStatusChecker ExtensionStatusChecker { get; set; }

        public ITransferFilter TransferFilter { get; set; }

        public ICallLogger CallLogger { get; set; }

        private ICallFilter _callFilter = null;

        public CallManagerExtensions()
        {
            ExtensionStatusChecker = new DefaultExtensionStatusChecker();
            CallLogger = new DebugLogger();
        }
    }

    class DefaultExtensionStatusChecker : IExtensionStatusChecker
    {
        public ExtensionStatusResult CheckStatus(RouteInfo routeParams)
        {
            // Returns no status for any route.
            return null;
        }
    }

}

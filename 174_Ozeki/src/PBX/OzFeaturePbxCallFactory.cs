/*
 * Exposes one lazily created instance that passes server-call creation on to the PBX's own
 * IPBXCallFactory service. Connect looks that service up and stores it, and Disconnect drops it.
 * Both CreateServerCall overloads pass their arguments straight through while the service is set
 * and return null otherwise, so callers get null before Connect or after Disconnect.
 */
using Ozeki.VoIP;


namespace Ozeki.PBX
{
    [Ozeki.OzA_NiceTypeName("PBX call factory")]
    public class OzFeaturePbxCallFactory : Ozeki.OzFeature, IPBXCallFactory
    {
        public static OzFeaturePbxCallFactory Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeaturePbxCallFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        public void Connect()
        {
            _callFactory = OzSrv_Pbx.Instance.Pbx.GetPbxService<IPBXCallFactory>();
        }

        public void Disconnect()
        {
            _callFactory = null;
        }

        public IPBXCall CreateServerCall(IExtensionBase extension, string dialedNumber)
        {
            if (_callFactory == null)
            {
                return null;
            }
            return _callFactory.CreateServerCall(extension, dialedNumber);
        }

        public IPBXCall CreateServerCall(IExtensionBase extension, DialParameters dialParams)
        {
            if (_callFactory == null)
            {
                return null;
            }
            return _callFactory.CreateServerCall(extension, dialParams);
        }

        protected override void DoRegisterTypes()
        {
            
        }

        private OzFeaturePbxCallFactory()
        {
            
        }

        private IPBXCallFactory _callFactory;
        private static OzFeaturePbxCallFactory _instance;
        private static readonly object _sync = new object();
    }
}

/*
 * Provides the single SYSTEM extension as a lazily created, double-checked singleton. It is
 * created and registered only if the connection manager has nothing under "SYSTEM@localhost".
 * Otherwise Instance stays null and the check repeats on the next access. Calls and messages sent
 * to it are ignored.
 */
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzSystemExtension : OzC, IExtension
    {
        static readonly object _sync = new object();

        const string id = "SYSTEM";

        static OzSystemExtension _instance;

        public static OzSystemExtension Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            if (OzConnectionManager.Instance["SYSTEM@localhost"] == null)
                            {
                                _instance = new OzSystemExtension();
                                _instance.Name = id;

                                string errorMessage;
                                // Any error text from Add is discarded.
                                OzConnectionManager.Instance.Add(_instance, out errorMessage);
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        OzSystemExtension()
        {
        }

        public string ExtensionID
        {
            get { return id; }
        }

        public string Type
        {
            get { return id; }
        }

        public void OnMessageReceived(Message message)
        {
        }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
        }
    }
}

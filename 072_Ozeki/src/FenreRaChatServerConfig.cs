/*
 * Lazily loads the three config entries from OzConfigManagerChatServer and caches each one in a
 * field after first access, so later reads return the same object. The web server config is
 * adjusted on its first load: while either of its ports is busy, both ports are moved up by two.
 */
using System.Net.Sockets;

namespace Ozeki
{
    public partial class FenreRaChatServer
    {
        public OzConfig_ChatServer ConfigChatServer
        {
            get
            {
                if (_ChatServerConfig != null)
                    return _ChatServerConfig;

                // SelectByType adds and returns a new default entry when none exists, so this
                // getter never caches null.
                _ChatServerConfig = OzConfigManagerChatServer.Instance.SelectByType<OzConfig_ChatServer>();
                return _ChatServerConfig;
            }
        }
        private OzConfig_ChatServer _ChatServerConfig = null;

        public OzConfig_MyValmeNia ConfigValmeNia
        {
            get
            {
                if (_MyValmeNiaConfig != null)
                    return _MyValmeNiaConfig;

                _MyValmeNiaConfig = OzConfigManagerChatServer.Instance.SelectByType<OzConfig_MyValmeNia>();
                return _MyValmeNiaConfig;
            }
        }
        OzConfig_MyValmeNia _MyValmeNiaConfig = null;
        
        public OzConfig_ChatServerWebserver ConfigWebserver
        {
            get
            {
                if (_webserverConfig != null)
                    return _webserverConfig;

                _webserverConfig = createConfigWebserver();
                return _webserverConfig;
            }
        }
        OzConfig_ChatServerWebserver _webserverConfig = null;

        private OzConfig_ChatServerWebserver createConfigWebserver()
        {
            OzConfig_ChatServerWebserver result=OzConfigManagerChatServer.Instance.SelectByType<OzConfig_ChatServerWebserver>();

            //adjust the ports if nessessary
            while(!isPortAvailable(result))
            {
                // Both ports shift by the same step, so they stay paired; for example, if 9010 or
                // 9011 is taken the pair becomes 9012 and 9013, then 9014 and 9015.
                result.Port+=2;
                result.HttpPort+=2;                               
            }

            return result;
        }

        private bool isPortAvailable(OzConfig_ChatServerWebserver conf)
        {
            OzHttpPrefix httpsServerPrefix = conf.GetHttpsServerPrefix();
            // The HTTPS port is probed before the HTTP check, so both ports are queried on every
            // call even when the first one is busy.
            bool httpsPortAvailable = OzPortResourceManager.Instance.IsPortAvailable(ProtocolType.Tcp, httpsServerPrefix.Port, shouldCloseAll: true);

            OzHttpPrefix httpServerPrefix = conf.GetHttpServerPrefix();
            if (!OzPortResourceManager.Instance.IsPortAvailable(ProtocolType.Tcp, httpServerPrefix.Port, shouldCloseAll: true) || !httpsPortAvailable)
            {
                // We found a busy port.
                return false;
            }

            return true;
        }
    }
}

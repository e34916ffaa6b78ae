/*
 * Single-instance chat web server that, when loaded or created, takes its web server settings from
 * the chat server app and then adds four request filters in order: home redirect, websocket, PHP
 * and static content. The PHP filter runs the PHP CGI executable against the web root and, before
 * each run, copies three Ozeki request headers into CGI environment variables.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using Ozeki;
using SocketHttpListener;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Chat webserver", ShortName = "Chat srv")]
    [OzA_Description("The chat webserver allows you to connect to Ozeki Chat.")]
    [OzA_Icon("server.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your chat server.")]
    [DataContract(Name = "OzSrv_ChatWebserver", Namespace = "Ozeki")]
    public class OzSrv_ChatWebserver : OzWebserver, IOzSingleInstance, IOzConfigProvider
    {
        private static readonly object sync = new object();
        private static OzSrv_ChatWebserver _instance;

        #region Public properties

        /// <summary>
        /// Double-checked locking together with the private constructor keeps one instance, created
        /// on first access.
        /// </summary>
        public static OzSrv_ChatWebserver Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzSrv_ChatWebserver();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor of singleton class
        /// </summary>
        OzSrv_ChatWebserver()
        {

        }

        #endregion


        #region Perform loaded and created

        protected override void PerformLoadedOrCreated2(OzCreateAction createAction)
        {
            M.LogSource = OzLogSource.Create("Chat webserver");

            // Settings are assigned before the filters are added.
            createConfig();
            createFilter();
        }
      
        #endregion


        private void createFilter()
        {
            AddFilter(OzHttpRequestFilterChatHome.Instance);
            AddFilter(OzHttpRequestFilterWebsocket.Instance);
            AddFilter(createPhpFilter());
            AddFilter(OzHttpRequestFilterStaticContent.Instance);
        }

        private OzHttpRequestFilterPHP createPhpFilter()
        {
            OzHttpRequestFilterPHP res = new OzHttpRequestFilterPHP();

            res.PHPExe = OzPHP_ResourceManager.PhpCgiExe();
            res.WWWRoot = OzFeatureMyOzeki.PathWWWRoot;

            // The hook receives the request context and the process start info, whose environment
            // variables it extends.
            res.ModifyPHPRequest = phpFilterModify;

            return res;
        }

        private void phpFilterModify(IOzHttpListenerContext context, ProcessStartInfo psi)
        {
            addCustomHeader(context.Request.Headers, "Ozeki-User", psi.EnvironmentVariables);
            addCustomHeader(context.Request.Headers, "Ozeki-Station", psi.EnvironmentVariables);
            addCustomHeader(context.Request.Headers, "Ozeki-Signature", psi.EnvironmentVariables);

        }

        /// <summary>
        /// The header is looked up by its lower-case name and, if present, stored as HTTP_ plus the
        /// name with dashes turned to underscores; spaces in the value become plus signs, so
        /// "Ozeki-User: a b" gives HTTP_Ozeki_User = "a+b". A missing header adds nothing.
        /// </summary>
        static void addCustomHeader(NameValueCollection Headers, string headerName, StringDictionary vars)
        {
            string headerNameLower = headerName.ToLowerInvariant();
            if (!Headers.Contains(headerNameLower)) return;

            string value = Headers[headerNameLower];

            vars.Add("HTTP_" + headerName.Replace("-", "_"), value.Replace(" ", "+"));
        }

        private void createConfig()
        {
			// The explicit cast throws if the app's web server config is not an OzConf_WebServer.
			Conf_WebServer = (OzConf_WebServer)OzAppChatServer.Instance.ConfigWebserver;
        }
    }
}

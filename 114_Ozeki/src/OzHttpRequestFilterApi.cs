using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Answers the HTTP API on a web server: /api/v2/... through OzHttpApiV2, and /api (v1) by
    /// running the command named in the "action" (or "command") parameter for the user given by
    /// the "username" and "password" parameters.
    /// </summary>
    public abstract class OzHttpRequestFilterApi : OzHttpRequestFilter
    {
        public const string PathV1 = "/api";
        public const string PathV2 = "/api/v2";

        public readonly OzConf_AuthProvider Conf_AuthProvider;
        public readonly OzConf_HttpApi Conf_HttpApi;
        public readonly OzHttpApiV2 ApiV2;

        /// <summary>
        /// The service whose web server this filter is on, when it is one of its own; its log gets
        /// the request summaries.
        /// </summary>
        public OzWebserver Srv { get; set; }

        protected OzHttpRequestFilterApi(OzConf_AuthProvider conf_AuthProvider, OzConf_HttpApi conf_HttpApi)
        {
            Conf_AuthProvider = conf_AuthProvider;
            Conf_HttpApi = conf_HttpApi;
            ApiV2 = new OzHttpApiV2(conf_AuthProvider, conf_HttpApi) { RequestFilterApi = this };
        }

        /// <summary>
        /// The server mode of the HTTP users this filter serves; users set up for the other mode are
        /// refused.
        /// </summary>
        public virtual OzHttpServerMode ExpectedHttpServerMode => OzHttpServerMode.Server;

        /// <summary>
        /// The settings of the web server the filter is on (request logging).
        /// </summary>
        public virtual OzConf_WebServer WebServerConfig => Srv?.Conf_WebServer;

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (path.Equals(PathV2, StringComparison.OrdinalIgnoreCase) || path.StartsWith(PathV2 + "/", StringComparison.OrdinalIgnoreCase))
            {
                processV2(context);
                return true;
            }
            if (path.Equals(PathV1, StringComparison.OrdinalIgnoreCase))
            {
                processV1(context);
                return true;
            }
            return false;
        }

        void processV2(IOzHttpListenerContext context)
        {
            var request = new OzHttpRequestParamsBasic(context, null, new Dictionary<string, string>());
            OzHttpResp resp = ApiV2.Response(request);
            // File and media replies are written and closed by the API itself.
            if (context.Response.IsClosed)
                return;
            writeBody(context, context.Response.StatusCode, resp.ContentType, resp.Body);
        }

        #region v1

        void processV1(IOzHttpListenerContext context)
        {
            // Parameter names are matched in lower case; values stay as sent.
            var parameters = new Dictionary<string, string>();
            foreach (var p in OzHttpResponseGenerator.ReadParameters(context.Request))
                parameters[p.Key.ToLowerInvariant()] = p.Value;

            var request = new OzHttpRequestParamsBasic(context, null, parameters);
            var apiContext = new OzApi_Context_HttpRequest(request);
            OzApi_CommandResult result = ExecuteV1(apiContext);

            string format;
            parameters.TryGetValue("responseformat", out format);
            format = (format ?? "").ToLowerInvariant();
            if (format.Contains("json"))
            {
                int status;
                string json = result.ToJson(out status);
                writeBody(context, status, "application/json; charset=utf-8", json);
            }
            else if (format.Contains("html"))
            {
                writeBody(context, 200, "text/html; charset=utf-8", result.ToString());
            }
            else
            {
                writeBody(context, 200, "application/xml; charset=utf-8", result.ToXml(Conf_HttpApi != null && Conf_HttpApi.IncludeDTDDeclaration));
            }
        }

        /// <summary>
        /// Creates the command of the request, logs its user in when the command requires it, and
        /// runs it; any failure gives the API's error result.
        /// </summary>
        public OzApi_CommandResult ExecuteV1(OzApi_Context_HttpRequest apiContext)
        {
            OzApi_CommandResultStandard error;
            OzApi_Command command = OzApi_Commands.Instance.CreateCommand(apiContext, out error);
            if (command == null)
                return error;

            error.Command = command.Name;
            if (command.RequiresAuthorization)
            {
                OzC user = authenticate(apiContext.Request.RequestParamList, out error);
                if (user == null)
                {
                    error.Command = command.Name;
                    return error;
                }
                apiContext.User = user;
            }

            try
            {
                OzApi_Execute executor = command.Executor ?? new OzApi_Execute();
                return executor.Execute(command, apiContext);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "HTTP API command '" + command.Name + "' failed: " + ex.Message);
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MessageQueueError, ex.Message) { Command = command.Name };
            }
        }

        OzC authenticate(Dictionary<string, string> parameters, out OzApi_CommandResultStandard error)
        {
            string username, password;
            parameters.TryGetValue("username", out username);
            parameters.TryGetValue("password", out password);
            if (string.IsNullOrEmpty(username))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.AuthRequired, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.AuthRequired, new object[0]));
                return null;
            }

            OzAuthenticationProvider provider = Conf_AuthProvider?.AuthProvider?.Item;
            OzAuthenticationResult result = provider?.Authenticate(new OzAuthenticationRequest { Username = username, Password = password ?? "" });
            if (result == null || result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.AuthFailed, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.AuthFailed, new object[0]));
                return null;
            }

            CyneTraStrings.GetUsernameAndDomainAndStation(username, out string name, out string domain, out string _);
            OzC user = OzConnectionManager.Instance[name + "@" + (string.IsNullOrEmpty(domain) ? "localhost" : domain)];
            // An HTTP user set up for the other server mode may not use this endpoint.
            var httpUser = user as OzC_HttpUser;
            if (user == null || (httpUser != null && (httpUser.ConfigOfImpl == null || httpUser.ConfigOfImpl.HttpServerMode != ExpectedHttpServerMode)))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ForbiddenUser, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.ForbiddenUser, new object[0]));
                return null;
            }

            error = null;
            return user;
        }

        #endregion

        static void writeBody(IOzHttpListenerContext context, int status, string contentType, string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                context.Response.StatusCode = status;
                context.Response.Close();
                return;
            }
            OzHttpResponseGenerator.sendText(context, status, contentType ?? "application/json", body);
        }
    }
}

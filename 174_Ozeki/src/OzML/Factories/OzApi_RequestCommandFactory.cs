/*
 * Creates Request commands from two sources: an element inside an OzML document, or an HTTP
 * request whose requestozml parameter carries OzML text. Both paths build the command from the
 * element and then apply the XML attributes or the HTTP parameters through the base factory
 * helpers. A non-Ok result after that step gives null.
 */
using Ozeki.OzML.Commands;
using System;
using System.Xml.Linq;

namespace Ozeki.OzML.Factories
{
    class OzApi_RequestCommandFactory : OzApi_CommandFactory
    {

        public OzApi_RequestCommandFactory()
            : base(typeof(OzApi_Command_Request), OzApi_ExecutePbx.Instance)
        {

        }


        /// <summary>
        /// XML path: the element is handed to the command as it is, and its name is not checked
        /// here.
        /// </summary>
        public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
                OzApi_Command_Request cmd = new OzApi_Command_Request(xElement);
                cmd = (OzApi_Command_Request)SetParametersXml(xElement, out error, cmd);
                if (error.Code != (int)OzApi_ResponseCodes.Ok)
                {
                    return null;
                }
                return cmd;
        }


        /// <summary>
        /// HTTP path: the parameter is looked up under the key "requestozml", although the error
        /// message calls it RequestOzML. The root element name is lowered before comparing, so
        /// &lt;REQUEST&gt; passes and &lt;Response&gt; is rejected.
        /// </summary>
        public override OzApi_Command CreateCommand(OzApi_Context_HttpRequest r, out OzApi_CommandResultStandard error)
        {
            string script;
            if (!r.Request.RequestParamList.TryGetValue("requestozml", out script))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "RequestOzML", "Request"));
                return null;
            }
            XElement xElement = getXML(script, out error);
            if (xElement == null)
            {
                return null;
            }

            var name = xElement.Name.LocalName.ToLowerInvariant();
            if (!name.Equals("request"))
			{
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error, "Error occured while parsing message: Request command needs to be nested between <Request></Request> nodes");
                return null;
			}
            var cmd = new OzApi_Command_Request(xElement);
            cmd = (OzApi_Command_Request)SetParametersHttpRequest(r, out error, cmd);
            cmd.Executor = Executor;
            if (error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return null;
            }
            return cmd;
        }

        /// <summary>
        /// Wraps XElement.Parse: malformed text becomes an Unknown_error result carrying the
        /// parser's message, and a successful parse sets error to null.
        /// </summary>
        private XElement getXML(string script, out OzApi_CommandResultStandard error)
        {
            try
            {
                var xml = XElement.Parse(script);
                error = null;
                return xml;
            }
            catch (Exception e)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error, "Exception occured while parsing message: " + e.Message);
                return null;
            }
        }

    }
}

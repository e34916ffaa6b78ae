/*
 * Builds command objects of a configured type and fills their properties from either an HTTP
 * request's parameters or an XML element. Each CreateCommand call makes a fresh instance of T and
 * gives it the shared Executor. It then walks the properties marked with OzA_Api_Param in the
 * order reflection returns them and stops at the first missing or rejected value. A failure yields
 * a null command plus an InvalidParameter result naming the parameter, and success yields the
 * command plus an Ok result. A prototype instance made in the two-argument constructor supplies
 * the factory's ID and aliases.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace Ozeki
{
    /// <summary>
    /// Class for creating command instances.
    /// </summary>
    public class OzApi_CommandFactory : OzManagedItem
    {
        /// <summary>
        /// The command type instantiated by each CreateCommand call; it is set by the two-argument
        /// constructor.
        /// </summary>
        public Type T;
        public OzApi_Execute Executor;
        /// <summary>
        /// Created once per factory and used only for naming; commands handed to callers are new
        /// instances, not this one.
        /// </summary>
        private readonly OzApi_Command _commandPrototype;

        public OzApi_Command CommandPrototype { get { return _commandPrototype; } }
        public string[] CommandAliases => _commandPrototype?.Aliases;

        /// <summary>
        /// The ID is the prototype's Name in lower case, so a Name of SendMessage gives
        /// sendmessage; without a prototype the base ID is used.
        /// </summary>
        protected override string GetID()
        {
            if (_commandPrototype != null)
            {
                return CommandPrototype.Name.ToLowerInvariant();
            }
            else
            {
                return base.GetID();
            }
        }

        /// <summary>
        /// Creates new command by the HTTP request's parameters.
        /// </summary>
        public virtual OzApi_Command CreateCommand(OzApi_Context_HttpRequest r, out OzApi_CommandResultStandard error)
        {
            // A new instance per request, so parameter values set for one request never end up on
            // another request's command.
            var cmd = Activator.CreateInstance(T) as OzApi_Command;
            cmd.Executor = Executor;
            return SetParametersHttpRequest(r, out error, cmd);
        }


        /// <summary>
        /// Creates a new command by the command name and parameters in XmlElement.
        /// </summary>
        public virtual OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            var cmd = Activator.CreateInstance(T) as OzApi_Command;
            cmd.Executor = Executor;
            return SetParametersXml(xElement, out error, cmd);
        }

        /// <summary>
        /// Lists each public property of the entity that carries OzA_Api_Param, with its current
        /// value. The reported Name is the property name itself, and both the HTTP and XML lookups
        /// match against it.
        /// </summary>
        public static IEnumerable<OzApi_ParamDescriptionOfObject> GetHttpParameterDescriptions(object entity)
        {
            Type t = entity.GetType();
            List<OzApi_ParamDescriptionOfObject> list = new List<OzApi_ParamDescriptionOfObject>();
            PropertyInfo[] properties = t.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                GetHttpParameterDescription(entity, propertyInfo, list);
            }
            return list;
        }

        private static void GetHttpParameterDescription(object entity, PropertyInfo property, List<OzApi_ParamDescriptionOfObject> list)
        {
            // A property with more than one OzA_Api_Param attribute is added once per such
            // attribute.
            foreach (var attribute in property.GetCustomAttributes(true))
            {
                OzA_Api_Param apiParam = attribute as OzA_Api_Param;

                if (apiParam != null)
                {
                    string name = property.Name;
                    object value = property.GetValue(entity, null);

                    list.Add(new OzApi_ParamDescriptionOfObject
                    { PropertyName = property.Name, PropertyValue = value, Mandatory = apiParam.Mandatory, XmlValueParam = apiParam.XmlValueParam, Name = name});
                }
            }
        }

        /// <summary>
        /// error is always assigned, so callers can return it directly; the message names this
        /// factory's ID rather than the request's wording.
        /// </summary>
        protected OzApi_Command SetParametersHttpRequest(OzApi_Context_HttpRequest r, out OzApi_CommandResultStandard error, OzApi_Command command)
        {
            if (!SetParametersFromHttpRequest(command, r, out string missingParamName))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, $"Missing or invalid parameter '{missingParamName}' for command '{GetID()}'");
                return null;
            }

            error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            return command;
        }

        /// <summary>
        /// Virtual so a derived factory can replace the matching. The default stops at the first
        /// failing parameter, and the properties set before it stay set on the command.
        /// </summary>
        protected virtual bool SetParametersFromHttpRequest(OzApi_Command command, OzApi_Context_HttpRequest r, out string missingParamName)
        {
            missingParamName = null;
            foreach (var propertyInfo in GetHttpParameterDescriptions(command))
            {
                if (!setParameter(command, propertyInfo, r, out missingParamName))
                {
                    return false;
                }
            }

            return true;
        }

        private bool setParameter(OzApi_Command command, OzApi_ParamDescriptionOfObject paramDescription, OzApi_Context_HttpRequest r, out string missingParamName)
        {
            missingParamName = null;
            PropertyInfo propertyInfo = T.GetProperty(paramDescription.PropertyName);
            // Request keys are matched by the lowercased name, so a property named Recipient is
            // read from the parameter recipient.
            string name = paramDescription.Name.ToLowerInvariant();
            // The "command" property is always read from the "action" request parameter if
            // "action" is present.
            if (name == "command" && r.Request.RequestParamList.ContainsKey("action"))
            {
                name = "action";
            }
            // An absent optional parameter leaves the property at its default and counts as
            // success; an absent mandatory one reports its name.
            if (!r.Request.RequestParamList.ContainsKey(name))
            {
                if (paramDescription.Mandatory)
                {
                    missingParamName = paramDescription.Name;
                    return false;
                }
                return true;
            }
            string value = r.Request.RequestParamList[name];
            // SetParameter decides whether the text suits the property; a false result is reported
            // with the same missing-or-invalid message as an absent value.
            if (!command.SetParameter(propertyInfo.Name, value))
            {
                missingParamName = paramDescription.Name;
                return false;
            }
            return true;
        }

        protected OzApi_Command SetParametersXml(XElement xElement, out OzApi_CommandResultStandard error, OzApi_Command command)
        {
            error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            if (!SetParametersFromXml(command, xElement, out string missingParamName))
            {
                // Unlike the HTTP path, this message names the XML element rather than the factory
                // ID.
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, $"Missing or invalid parameter '{missingParamName}' for command '{xElement.Name.LocalName}'");
                return null;
            }

            return command;
        }

        /// <summary>
        /// Static so XML parameters can be applied to a command without a factory instance. It uses
        /// the same attribute-marked properties as the HTTP path.
        /// </summary>
        public static bool SetParametersFromXml(OzApi_Command command, XElement xElement, out string missingParamName)
        {
            missingParamName = null;
            foreach (var paramDescription in GetHttpParameterDescriptions(command))
            {
                if (!SetParameterFromXml(command, xElement, paramDescription, out missingParamName))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool SetParameterFromXml(OzApi_Command command, XElement xElement, OzApi_ParamDescriptionOfObject info, out string missingParamName)
        {
            Type t = command.GetType();
            string name = info.Name;
            PropertyInfo propertyInfo = t.GetProperty(info.PropertyName);
            XAttribute xAttribute = null;
            // Attribute names are compared case-insensitively and the first match wins, so To="x"
            // satisfies a parameter named to.
            foreach (XAttribute attribute2 in xElement.Attributes())
            {
                if (attribute2.Name.LocalName.ToLowerInvariant().Equals(name.ToString().ToLowerInvariant()))
                {
                    xAttribute = attribute2;
                    break;
                }
            }
            missingParamName = "";
            string value;
            // Without an attribute, optional parameters succeed untouched. A mandatory parameter
            // flagged XmlValueParam may fall back to the element's own text, but only when the
            // element has no child elements and the text is non-empty; for example, <x>hello</x>
            // supplies "hello".
            if (xAttribute == null)
            {
                if (!info.Mandatory)
                {
                    return true;
                }
                if (!info.XmlValueParam || xElement.HasElements)
                {
                    missingParamName = info.Name;
                    return false;
                }
                if (string.IsNullOrEmpty(xElement.Value))
                {
                    missingParamName = info.Name;
                    return false;
                }
                value = xElement.Value;
            }
            else
            {
                value = xAttribute.Value;
            }
            if (!command.SetParameter(propertyInfo.Name, value))
            {
                missingParamName = info.Name;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves T, Executor and the prototype unset; GetID then falls back to the base ID, and
        /// CommandAliases is null.
        /// </summary>
        public OzApi_CommandFactory()
        {
        }

        public OzApi_CommandFactory(Type t, OzApi_Execute executor)
        {
            T = t;
            Executor = executor;
            // Activator.CreateInstance here needs t to have a public parameterless constructor;
            // the instance serves only as the naming prototype.
            _commandPrototype = Activator.CreateInstance(t) as OzApi_Command;
        }
    }
}

/*
 * Creates Foreach commands. Once the base factory succeeds, IsValidOzML checks that every direct
 * child builds as a command. Only then is the whole element, children included, stored on the
 * command as a string in CommandXML.
 */
using System;
using System.Xml.Linq;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Factories
{
    class ForeachCommandFactory: OzApi_CommandFactory
    {
        public ForeachCommandFactory()
            : base(typeof(OzApi_Command_Foreach), OzApi_ExecutePbx.Instance)
        {
        }

        public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            var baseCommand = base.CreateCommand(xElement, out error);
            if (error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return baseCommand;
            }
            // An invalid child makes the factory return null together with that child's error,
            // even though the base command was already created.
            error = IsValidOzML(xElement);
            if(error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return null;
            }
            ((OzApi_Command_Foreach)baseCommand).CommandXML = xElement.ToString();
            return baseCommand;
        }

        /// <summary>
        /// Builds each direct child through the shared registry and returns the first non-Ok
        /// result; a childless element, or one whose children all build, gives Ok. The commands
        /// built here are thrown away, since only the error matters. An exception becomes an
        /// Unknown_error result instead of propagating.
        /// </summary>
        public OzApi_CommandResultStandard IsValidOzML(XElement xElement)
        {
            var error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            try
            {
                if (xElement.HasElements)
                {
                    foreach (var element in xElement.Elements())
                    {
                        OzApi_Commands.Instance.CreateCommand(element, out error);
                        if (error.Code != (int)OzApi_ResponseCodes.Ok)
                        {
                            return error;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error,
                    "Exception occured while parsing message: " + ex.Message);
            }
            return error;
        }
    }
}

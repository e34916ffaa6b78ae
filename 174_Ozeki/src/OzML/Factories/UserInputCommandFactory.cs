/*
 * Builds UserInput commands. The optional <InitialCommands> and <Inputs> children go to the
 * constructor, and then the attributes are applied. If applying attributes fails, the command is
 * returned with that error. Otherwise the digit counts and the timeout are checked, defaults are
 * filled in, and any failed check makes the factory return null.
 */
using System.Xml.Linq;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Factories
{
    class UserInputCommandFactory : OzApi_CommandFactory
    {
        public UserInputCommandFactory()
            : base(typeof(OzApi_Command_UserInput), OzApi_ExecutePbx.Instance)
        {
        }

        public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            var cmd = new OzApi_Command_UserInput(xElement.Element("InitialCommands"), xElement.Element("Inputs"));
            cmd = (OzApi_Command_UserInput)SetParametersXml(xElement, out error, cmd);
            if (error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return cmd;
            }
            // Checks run in this order, and only the first failure is recorded: negative Digits,
            // MinDigits or MaxDigits, then MinDigits above MaxDigits, then a negative Timeout. For
            // example, MinDigits 4 with MaxDigits 2 fails at the fourth check.
            if(cmd.Digits < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                   string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Digits cannot be an negative number", "UserInput"));
            }
            else if (cmd.MinDigits < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                   string.Format("Missing or invalid parameter '{0}' for command '{1}'", "MinDigits cannot be an negative number", "UserInput"));
            }
            else if (cmd.MaxDigits < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                   string.Format("Missing or invalid parameter '{0}' for command '{1}'", "MaxDigits cannot be an negative number", "UserInput"));
            }
            else if(cmd.MinDigits > cmd.MaxDigits)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                   string.Format("Missing or invalid parameter '{0}' for command '{1}'", "MaxDigits cannot be lesser than MinDigits", "UserInput"));
            }
            else if (cmd.Timeout < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch, "Timout cannot be lesser than 0");
            }
            // When Digits and MaxDigits are both 0, Digits becomes 1; otherwise a MinDigits of 0
            // becomes 1. For example, Digits 0, MinDigits 0 and MaxDigits 5 ends with MinDigits 1.
            if (cmd.Digits == 0 && cmd.MaxDigits == 0 && cmd.MaxDigits == 0)
            {
                cmd.Digits = 1;
            }
            else if (cmd.MinDigits == 0)
            {
                cmd.MinDigits = 1;
            }
            // Validation errors take effect only here, after the defaults above have already been
            // written to the command.
            if(error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return null;
            }
            return cmd;
        }
    }
}

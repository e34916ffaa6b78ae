using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Ozeki.OzML
{
    /// <summary>
    /// The OzML interpreter that IVR extensions, voicemail, alarms and database calls run: it
    /// parses an OzML script into commands and runs them in its context, passing on their errors
    /// and notifications, and checks scripts for valid syntax.
    /// </summary>
    public class OzMLEngine
    {
        private readonly OzApi_Context _context;
        private OzCommandSetExecutor _executor;

        public event EventHandler OnCompleted;
        public event EventHandler<CommandResultEventArgs> OnErrorOccured;
        public event EventHandler<NotificationEventArgs> OnNotificationSent;

        public OzMLEngine(OzApi_Context context)
        {
            _context = context ?? new OzApi_Context();
        }

        public void SetVar(string name, string value)
        {
            _context.SetVar(name, value);
        }

        public void SetArray(string name, System.Collections.IEnumerable items)
        {
            _context.SetArray(name, items.Cast<object>().ToList());
        }

        /// <summary>
        /// Runs the script; an invalid script is reported through OnErrorOccured and the engine
        /// completes at once.
        /// </summary>
        public void RunBatch(string ozml)
        {
            OzApi_CommandResultStandard error = null;
            List<OzApi_Command> commands = string.IsNullOrWhiteSpace(ozml)
                ? new List<OzApi_Command>()
                : new OzMLCommandParser().ParseResponseXmlCommands(ozml.Trim(), out error);
            if (commands == null)
            {
                OnErrorOccured?.Invoke(this, new CommandResultEventArgs(error));
                OnCompleted?.Invoke(this, EventArgs.Empty);
                return;
            }

            var executor = new OzCommandSetExecutor(commands, _context);
            executor.OnError += (s, e) => OnErrorOccured?.Invoke(this, e);
            executor.OnNotification += (s, e) => OnNotificationSent?.Invoke(this, e);
            executor.OnCompleted += (s, e) => OnCompleted?.Invoke(this, EventArgs.Empty);
            _executor = executor;
            executor.Start();
        }

        public void Cancel()
        {
            var executor = _executor;
            if (executor != null)
            {
                executor.Cancel();
            }
        }

        /// <summary>Code 200 when every element of the script is a valid command.</summary>
        public OzApi_CommandResultStandard IsValidResponseSyntax(string ozml)
        {
            if (string.IsNullOrWhiteSpace(ozml))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParseError, "The OzML script is empty.");
            }
            OzApi_CommandResultStandard error = null;
            new OzMLCommandParser().ParseResponseXmlCommands(ozml.Trim(), out error);
            return error;
        }

        /// <summary>True when the script is one valid Request command.</summary>
        public bool IsValidRequestSyntax(string ozml, out OzApi_CommandResultStandard result)
        {
            try
            {
                XElement root = XDocument.Parse(ozml ?? "").Root;
                // The database calls hand their Request inside a Response, as their sample scripts have it.
                if (OzMLCommandParser.IsContainer(root) && root.Elements().Count() == 1) root = root.Elements().First();
                if (!root.Name.LocalName.Equals("Request", StringComparison.OrdinalIgnoreCase))
                {
                    result = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParseError, "The root element must be Request.");
                    return false;
                }
            }
            catch (XmlException e)
            {
                result = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParseError, "Invalid OzML: " + e.Message);
                return false;
            }
            new OzMLCommandParser().ParseResponseXmlCommands(ozml.Trim(), out result);
            return result.Code == (int)OzApi_ResponseCodes.Ok;
        }
    }
}

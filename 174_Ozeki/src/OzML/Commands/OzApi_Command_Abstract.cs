/*
 * Provides the shared base for OzML commands: it takes in parameters, fills in $-variables later,
 * signals completion once, and parses OzML for commands that receive follow-up markup. A caller
 * sets parameters through SetParameter and then calls Start. Start first substitutes context
 * variables into any deferred values and only then runs the subclass's OnStarted, while Execute
 * skips that substitution. Subclasses signal the end of their work through OnCompleted, which runs
 * OnCleanUp and raises the completion event at most once, even when Cancel and normal completion
 * happen on different threads.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki.OzML.Commands
{
    public abstract class OzApi_Command_Abstract : OzApi_CommandPbx
    {
		/// <summary>
		/// Matches a dollar sign followed by letters, digits and dots, so in "Hi $caller.name!" the
		/// match is "$caller.name" and the "!" is left in place.
		/// </summary>
		private static Regex regexKeywordWithDollarSign = new Regex("\\$[a-zA-Z0-9\\.]+", RegexOptions.Compiled);
        protected OzApi_Context InnerCommandContext;
        protected OzApi_Context OriginalContext;

        /// <summary>
        /// Maps parameter name to raw value for every value that contained "$". These stay
        /// unresolved until Start, and no entry is ever removed, so each Start resolves them again
        /// against its own context.
        /// </summary>
        private Dictionary<string, string> variableParameters;
        private Type type;
        /// <summary>
        /// Holds 0 until completion and 1 afterwards. It is changed only through
        /// Interlocked.Exchange, so completion is signalled once even across threads.
        /// </summary>
        private int isCompleted;

        //
        //  Interface
        //
        public abstract OzApi_CommandResultStandard OnStarted(OzApi_Context context);

        /// <summary>
        /// Goes straight to OnStarted without resolving deferred $-values, so any property fed by
        /// such a value keeps whatever it held before.
        /// </summary>
        public override OzApi_CommandResult Execute(OzApi_Context context)
        {
            return OnStarted(context);
        }

        public override OzApi_CommandResultStandard Start(OzApi_Context context)
        {
            // Resolution must run before OnStarted because the subclass reads the properties this
            // step fills. A value that fails to load aborts the command with
            // MissingOrIllegalParameter.
            if(!LoadContextValuesIntoProperties(context))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrIllegalParameter);
            }

            return OnStarted(context);
        }

        public override bool SetParameter(string paramName, string value)
        {
            if (!IsValidParameterName(paramName))
            {
                return false;
            }

            // A value containing "$" cannot be converted yet, because the variable it names only
            // exists in the context later passed to Start. The raw text is stored and true is
            // returned without loading it into the property.
            if(value.Contains("$"))
            {
                variableParameters[paramName] = value;
                return true;
            }

            return LoadValueIntoProperty(paramName, value);
        }

		public override string Name
		{
			get;
		}

		public override string Description
		{
			get;
		}

		public override bool RequestSupported
		{
			get;
		}

		public override bool ResponseSupported
		{
			get;
		}

		public override bool NeedCall
		{
			get;
		}

		public override List<OzApi_ResponseCodes> Responses
		{
			get;
		}

		public override OzApi_CommandCategory Category
		{
			get;
		}

		/// <summary>
		/// Runs the subclass cancel hook first, then completes with backPressed false. If the
		/// command had already completed, OnCompleted returns early and no second completion event
		/// is raised.
		/// </summary>
		public override void Cancel()
		{
			OnCancel();
			OnCompleted(false);
		}

        //
        //  Notification
        //
        protected void OnCompleted(bool backPressed = false)
        {
            // Exchange returns the previous value, so only the first caller sees 0 and goes on;
            // every later call, whether from Cancel or the subclass, returns here.
            if (Interlocked.Exchange(ref isCompleted, 1) != 0)
            {
                return;
            }

            // Exceptions from cleanup are swallowed so that the completion event is still raised.
            try
            {
                OnCleanUp();
            }
            catch (Exception)
            {
            }

            // Completion always carries a Success result; errors travel separately through
            // OnErrorOccured.
            CallOnCompleted(new CommandResultEventArgs(new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success), null, backPressed));
        }

        protected virtual void OnCleanUp()
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected void OnErrorOccured(OzApi_CommandResultStandard error, string to = null)
        {
            CallOnError(new CommandResultEventArgs(error, to));
        }

        //
        //  OzML 
        //
        protected List<OzApi_Command> ParseOzML(string ozml)
        {
            // Returns null for null or empty input, an empty list after a parse error that has
            // already been reported through OnErrorOccured, and the parsed commands otherwise, so
            // callers must handle all three outcomes.
            if(string.IsNullOrEmpty(ozml))
            {
                return null;
            }

            // Trimming first lets markup that starts with whitespace still be recognised by its
            // leading '<'.
            ozml = prepareOzml(ozml.Trim());

            List<OzApi_Command> parsedOzML = null;

            // Null on fail, empty if the parse is successful and there are no commands in the result.
            var parser = new OzMLCommandParser();
            OzApi_CommandResultStandard standard;
            parsedOzML = parser.ParseResponseXmlCommands(ozml, out standard);
            if (parsedOzML == null)
            {
				// Error happened and an empty result should be returned
				OnErrorOccured(standard, null);

				return new List<OzApi_Command>();
            }

            return parsedOzML;
        }

        private string prepareOzml(string ozml)
        {
            // Text that does not start with '<' is treated as plain speech. For example, "Hello &
            // bye" becomes a Response holding one Speak element whose content is the XML-encoded
            // text.
            if(ozml.StartsWith("<"))
            {
                return ozml;
            }

            ozml = "<?xml version=\"1.0\"?>\r\n" +
                            "<Response>\r\n" +
                            "    <Speak>" + CyneTraStrings.XmlStringEncode(ozml) + "</Speak>\r\n" +
                            "</Response>";

            return ozml;
        }

        protected string SendNotification(OzApi_CommandResult notification, string to)
        {
            // Raises the notification event and returns whatever OzML a handler placed in
            // ResponseOzML on the event arguments; the result can then be passed to ParseOzML.
            var eventArgs = new NotificationEventArgs(notification, to);
            CallOnNotification(eventArgs);
            return eventArgs.ResponseOzML;
        }

        //
        //  For variables see $
        //
        private bool LoadContextValuesIntoProperties(OzApi_Context context)
        {
            // Stops at the first value that fails to load, leaving any later deferred parameters
            // unresolved.
            foreach (var nameValue in variableParameters)
            {
                string paramName = nameValue.Key;
                string value = nameValue.Value;
                string result = replaceKeywordsToValues(value, context);
                if(!LoadValueIntoProperty(paramName, result))
                {
                    return false;
                }
            }
            return true;
        }

        protected string replaceKeywordsToValues(string input, OzApi_Context context)
        {
            // Each match is replaced by the value the evaluator below returns; text outside the
            // matches is copied unchanged.
            return regexKeywordWithDollarSign.Replace(input, match => findValueForKeywordInContext(match, context));
        }

        private string findValueForKeywordInContext(Match match, OzApi_Context context)
        {
            var keywordWithPrefix = match.Value;
            var keyword = keywordWithPrefix.Substring(1);
            // Drops one trailing dot picked up from sentence punctuation, so "$name." looks up
            // "name". The length check keeps a lone "." from becoming an empty key.
            if (keyword.EndsWith(".") && keyword.Length > 1)
            {
                keyword = keyword.Substring(0, keyword.Length - 1);
            }
            var output = context.GetVar(keyword);
            // An unknown variable becomes an empty string, so "Hello $missing" resolves to "Hello
            // ".
            if (output == null)
            {
                return string.Empty;
            }
            return output.ToString();
        }

        protected OzApi_Command_Abstract()
        {
            this.type = GetType();
            // The dictionary must exist before any SetParameter call, because that method may
            // store into it.
            variableParameters = new Dictionary<string, string>();
        }
    }
}

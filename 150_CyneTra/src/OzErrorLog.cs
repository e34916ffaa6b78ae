/*
 * Turns numeric codes into messages that carry a level and the code, and hands them to a logger. A
 * caller passes a code and name/value pairs to one of the Report or GetMessage overloads. These
 * join the pairs into one name=value&name=value string, look up the code's text template, replace
 * each [NAME] placeholder with its value, and put the level and the code in front. Subclasses add
 * their own codes by overriding GetMessageDescr, which is asked only for codes the built-in switch
 * does not know. Each message built also becomes LastErrorCode and LastErrorMessage, which every
 * caller of the same instance shares.
 */
using System;
using System.Collections;


namespace CyneTra
{
	/// *
	/// * Description:
	/// * ============
	/// *
	/// * base error log: error codes, message texts and reporting to a logger
	/// *
	public class OzErrorLog
    {
        /// <summary>
        /// When false, the default for a bool field, Report returns only the first line of an
        /// UNHANDLED_EXCEPTION message; the logger still gets the whole text.
        /// </summary>
        public bool DisplayStackTraceOnErrors;
        /// <summary>
        /// Used by every Report overload that takes no logger argument. It stays null for the
        /// shared Instance, so those calls log nothing and return the message with a "[ memory ]"
        /// prefix.
        /// </summary>
        public OzLogger Logger;

        /// <summary>
        /// These three values bound the levels that IsError, IsWarning and IsInfo test: 1800 up to
        /// 2799 is an error, 2800 up to 2999 a warning, and 3000 and above an info. Each of the
        /// three also has its own "[MSG]" template in DoGetMessageDescr.
        /// </summary>
        public const int GENERAL_ERROR = 1800;
        public const int GENERAL_WARNING = 2800;
        public const int GENERAL_INFO = 3000;

        /// <summary>
        /// Equal to GENERAL_ERROR, so it cannot be a separate case in the switch of
        /// DoGetMessageDescr. Reporting it gives the "Error: [MSG]" text.
        /// </summary>
        public const int CONFIG_VALUEERROR_BASE = 1800;
        public const int CONFIG_VALUEERROR_MAN_NULL_NODEF = 1801;
        public const int CONFIG_VALUEERROR_MAN_NOTLIST_NOADD_NODEF = 1802;
        public const int CONFIG_VALUEERROR_MAN_NOTLIST_ADD_CHECKFAILED_NODEF = 1803;
        public const int CONFIG_VALUEERROR_MAN_NULLLIST_CHECKFAILED_NODEF = 1804;
        public const int CONFIG_VALUEERROR_CONVERT_CHECKFAILED_INT32 = 1805;
        public const int CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTG_NODEF = 1806;
        public const int CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTGE_NODEF = 1807;
        public const int CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTL_NODEF = 1808;
        public const int CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTLE_NODEF = 1809;
        public const int CONFIG_RESOLVEHOSTNAMEERROR = 1810;
        public const int CONFIG_INVALIDHOSTNAME = 1811;
        public const int INPUT_DATETIMEERROR = 1812;
        public const int INPUT_DATETIMEFORMATERROR = 1813;
        /// <summary>
        /// Lies in the error range. Report cuts its returned message to the first line unless
        /// DisplayStackTraceOnErrors is set.
        /// </summary>
        public const int UNHANDLED_EXCEPTION = 1999;

        /// <summary>
        /// Same value as GENERAL_WARNING, so it is reported with the "Warning: [MSG]" template. In
        /// the texts of DoGetMessageDescr, every code whose name ends in _DEF has a [DEFVALUE]
        /// placeholder, and no code ending in _NODEF has one.
        /// </summary>
        public const int WARN_CONFIG_VALUE_BASE = 2800;
        public const int WARN_CONFIG_VALUE_CONVERT_CHECKFAILED_INT32 = 2801;
        public const int WARN_CONFIG_VALUE_CHECKFAILED_MUSTG_DEF = 2802;
        public const int WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTG_NODEF = 2803;
        public const int WARN_CONFIG_VALUE_CHECKFAILED_MUSTGE_DEF = 2804;
        public const int WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTGE_NODEF = 2805;
        public const int WARN_CONFIG_VALUE_CHECKFAILED_MUSTL_DEF = 2806;
        public const int WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTL_NODEF = 2807;
        public const int WARN_CONFIG_VALUE_CHECKFAILED_MUSTLE_DEF = 2808;
        public const int WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTLE_NODEF = 2809;
        public const int WARN_CONFIG_VALUE_MAN_NULL_DEF = 2810;
        public const int WARN_CONFIG_VALUE_MAN_NOTLIST_NOADD_DEF = 2811;
        public const int WARN_CONFIG_VALUE_OPT_NOTLIST_NOADD_DEF = 2812;
        public const int WARN_CONFIG_VALUE_OPT_NOTLIST_NOADD_NODEF = 2813;
        public const int WARN_CONFIG_VALUE_NOTLIST_ADD_CHECKFAILED_DEF = 2814;
        public const int WARN_CONFIG_VALUE_OPT_NOTLIST_ADD_CHECKFAILED_NODEF = 2955;
        public const int WARN_CONFIG_VALUE_NULLLIST_CHECKFAILED_DEF = 2816;
        public const int WARN_CONFIG_VALUE_OPT_NULLLIST_CHECKFAILED_NODEF = 2817;

        /// <summary>
        /// Set on each call to GetMessage(int, string), which every Report and GetMessage overload
        /// here reaches. They hold the latest message built, whatever its level, and the empty
        /// string until the first one.
        /// </summary>
        public int LastErrorCode;
        public string LastErrorMessage = "";

        /// <summary>
        /// Created on first use by Instance through the protected constructor; _sync makes only one
        /// thread do that first creation.
        /// </summary>
        private static OzErrorLog _instance;
        private static object _sync = new object();

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * creates with a default error logger (argument: defaultLogger)
		/// *
        public OzErrorLog(OzLogger defaultLogger)
        {
            Logger = defaultLogger;
        }

        /// <summary>
        /// Leaves Logger null. Used by Instance, and open to subclasses that set up their own
        /// logger.
        /// </summary>
        protected OzErrorLog()
        {
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * shared instance without a default logger
		/// *
        public static OzErrorLog Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops a
                // thread that waited on the lock from creating a second instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzErrorLog();
                        }
                    }
                }
                return _instance;
            }
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * tells whether an error code is an error
		/// *
        public virtual bool IsError(int errorCode)
        {
            // Half-open range: 1800 is an error, 2800 is not. Example: 1999 gives true, 2801 gives
            // false.
            if (errorCode >= GENERAL_ERROR & errorCode < GENERAL_WARNING)
            {
                return true;
            }
            return false;
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * tells whether an error code is a warning
		/// *
        public virtual bool IsWarning(int errorCode)
        {
            // True for 2800 to 2999. Example: 2955 gives true, 3000 gives false.
            if (errorCode >= GENERAL_WARNING & errorCode < GENERAL_INFO)
            {
                return true;
            }
            return false;
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * tells whether an error is just an information
		/// *
        public virtual bool IsInfo(int errorCode)
        {
            // No upper bound, so any code from 3000 up counts as info. Codes below 1800 are none
            // of error, warning or info.
            if (errorCode >= GENERAL_INFO)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every parameter value goes through this before it is joined into the
        /// name=value&amp;name=value string; names are put in as given.
        /// </summary>
        private static string UrlEncode(string s)
        {
            return CyneTraStrings.UrlEncode(s);
        }

        public string GetLastErrorMessage()
        {
            return LastErrorMessage;
        }

        /// <summary>
        /// The Report overloads with pairs differ only in the count of pairs, one to five, and in
        /// whether a logger is passed; without one the Logger field is used. Each builds the string
        /// in pair order, e.g. two pairs give name1=value1&amp;name2=value2 with the values
        /// encoded, and hands it to Report(OzLogger, int, string).
        /// </summary>
        public string Report(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val, string param4Name, string param4Val, string param5Name, string param5Val)
        {
            return Report(Logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val) + "&" + param4Name + "=" + UrlEncode(param4Val) + "&" + param5Name + "=" + UrlEncode(param5Val));
        }

        public string Report(OzLogger logger, int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val, string param4Name, string param4Val, string param5Name, string param5Val)
        {
            return Report(logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val) + "&" + param4Name + "=" + UrlEncode(param4Val) + "&" + param5Name + "=" + UrlEncode(param5Val));
        }

        public string Report(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val, string param4Name, string param4Val)
        {
            return Report(Logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val) + "&" + param4Name + "=" + UrlEncode(param4Val));
        }

        public string Report(OzLogger logger, int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val, string param4Name, string param4Val)
        {
            return Report(logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val) + "&" + param4Name + "=" + UrlEncode(param4Val));
        }

        public string Report(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val)
        {
            return Report(Logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val));
        }

        public string Report(OzLogger logger, int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val)
        {
            return Report(logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val));
        }

        public string Report(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val)
        {
            return Report(Logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val));
        }

        public string Report(OzLogger logger, int errorcode, string param1Name, string param1Val, string param2Name, string param2Val)
        {
            return Report(logger, errorcode, param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val));
        }

        public string Report(int errorcode, string param1Name, string param1Val)
        {
            return Report(Logger, errorcode, param1Name + "=" + UrlEncode(param1Val));
        }

        public string Report(OzLogger logger, int errorcode, string param1Name, string param1Val)
        {
            return Report(logger, errorcode, param1Name + "=" + UrlEncode(param1Val));
        }

        /// <summary>
        /// With an empty parameter string GetMessage skips placeholder filling, so any [NAME] in
        /// the template stays as written. Example: 1801 gives "... mandatory parameter '[PARAM]'.".
        /// </summary>
        public string Report(int errorcode)
        {
            return Report(Logger, errorcode, "");
        }

        public string Report(OzLogger logger, int errorcode)
        {
            return Report(logger, errorcode, "");
        }

        /// <summary>
        /// These GetMessage overloads build the same parameter string as Report, but they only
        /// format the message: nothing is logged, though LastErrorCode and LastErrorMessage still
        /// change.
        /// </summary>
        public string GetMessage(int errorcode)
        {
            return GetMessage(errorcode, string.Empty);
        }

        public string GetMessage(int errorcode, string param1Name, string param1Val)
        {
            string paramsUrl = param1Name + "=" + UrlEncode(param1Val);
            return GetMessage(errorcode, paramsUrl);
        }

        public string GetMessage(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val)
        {
            string paramsUrl = param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val);
            return GetMessage(errorcode, paramsUrl);
        }

        public string GetMessage(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val)
        {
            string paramsUrl = param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val);
            return GetMessage(errorcode, paramsUrl);
        }

        public string GetMessage(int errorcode, string param1Name, string param1Val, string param2Name, string param2Val, string param3Name, string param3Val, string param4Name, string param4Val)
        {
            string paramsUrl = param1Name + "=" + UrlEncode(param1Val) + "&" + param2Name + "=" + UrlEncode(param2Val) + "&" + param3Name + "=" + UrlEncode(param3Val) + "&" + param4Name + "=" + UrlEncode(param4Val);
            return GetMessage(errorcode, paramsUrl);
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * returns the message description for error codes of derived scopes
		/// *
        public virtual string GetMessageDescr(int errorcode, string paramsUrl)
        {
            // The empty string tells DoGetMessageDescr the code is unknown, and it then uses
            // "Unknown error.". An override should return text only for its own codes. Codes that
            // the base switch handles never reach this method.
            return "";
        }

        /// <summary>
        /// Picks the text template for a code. The placeholders in square brackets are filled in
        /// later by GetMessage. paramsUrl is only passed on to GetMessageDescr.
        /// </summary>
        private string DoGetMessageDescr(int errorcode, string paramsUrl)
        {
            string retVal;

            // Base codes are matched first. An override of GetMessageDescr therefore cannot change
            // their text, and a subclass code equal to a base code gets the base text.
            switch (errorcode)
            {
                // [MSG] is filled only if the parameters hold a key named MSG, e.g. Report(1800,
                // "MSG", text).
                case GENERAL_ERROR:
                    retVal = "Error: [MSG]";
                    break;

                case GENERAL_WARNING:
                    retVal = "Warning: [MSG]";
                    break;

                case GENERAL_INFO:
                    retVal = "Info: [MSG]";
                    break;

                case CONFIG_RESOLVEHOSTNAMEERROR:
                    retVal = "Error encountered when resolving address: '[HOSTNAME]' for parameter '[PARAM]' in section '[SECTIONNAME]'";
                    break;

                case CONFIG_INVALIDHOSTNAME:
                    retVal = "Invalid hostname '[HOSTNAME]' for parameter '[PARAM]' in section '[SECTIONNAME]'";
                    break;

                case CONFIG_VALUEERROR_MAN_NULL_NODEF:
                    retVal = "Cannot find value for mandatory parameter '[PARAM]'.";
                    break;

                case CONFIG_VALUEERROR_MAN_NOTLIST_NOADD_NODEF:
                    retVal = "Value '[VALUE]' for mandatory parameter '[PARAM]' is not an allowed value in file [LOCATION]. Allowed values are: [LIST].";
                    break;

                case CONFIG_VALUEERROR_MAN_NOTLIST_ADD_CHECKFAILED_NODEF:
                    retVal = "Invalid new value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION].";
                    break;

                case CONFIG_VALUEERROR_MAN_NULLLIST_CHECKFAILED_NODEF:
                    retVal = "Invalid value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION].";
                    break;

                case CONFIG_VALUEERROR_CONVERT_CHECKFAILED_INT32:
                    retVal = "Cannot convert value '[VALUE]' for parameter '[PARAM]' to an integer [LOCATION].";
                    break;

                case CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTG_NODEF:
                    retVal = "Invalid value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION]. Parameter must be greater than '[CHECKVALUE]'.";
                    break;

                case CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTGE_NODEF:
                    retVal = "Invalid value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION]. Parameter must be greater than or equal to '[CHECKVALUE]'.";
                    break;

                case CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTL_NODEF:
                    retVal = "Invalid value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION]. Parameter must be less than '[CHECKVALUE]'.";
                    break;

                case CONFIG_VALUEERROR_MAN_CHECKFAILED_MUSTLE_NODEF:
                    retVal = "Invalid value '[VALUE]' for mandatory parameter '[PARAM]' [LOCATION]. Parameter must be less than or equal to '[CHECKVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_CONVERT_CHECKFAILED_INT32:
                    retVal = "Cannot convert value '[VALUE]' for parameter '[PARAM]' to an integer [LOCATION].";
                    break;

                case WARN_CONFIG_VALUE_CHECKFAILED_MUSTG_DEF:
                    retVal = "Invalid value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Parameter must be greater than '[CHECKVALUE]'. Using default value '[DEFVALUE]'";
                    break;

                case WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTG_NODEF:
                    retVal = "Invalid value '[VALUE]' for optional parameter '[PARAM]' [LOCATION]. Parameter must be greater than '[CHECKVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_CHECKFAILED_MUSTGE_DEF:
                    retVal = "Invalid value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Parameter must be greater than or equal to '[CHECKVALUE]'. Using default value '[DEFVALUE]'";
                    break;

                case WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTGE_NODEF:
                    retVal = "Invalid value '[VALUE]' for optional parameter '[PARAM]' [LOCATION]. Parameter must be greater than or equal to '[CHECKVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_CHECKFAILED_MUSTL_DEF:
                    retVal = "Invalid value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Parameter must be less than '[CHECKVALUE]'. Using default value '[DEFVALUE]'";
                    break;

                case WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTL_NODEF:
                    retVal = "Invalid value '[VALUE]' for optional parameter '[PARAM]' [LOCATION]. Parameter must be less than '[CHECKVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_CHECKFAILED_MUSTLE_DEF:
                    retVal = "Invalid value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Parameter must be less than or equal to '[CHECKVALUE]'. Using default value '[DEFVALUE]'";
                    break;

                case WARN_CONFIG_VALUE_OPT_CHECKFAILED_MUSTLE_NODEF:
                    retVal = "Invalid value '[VALUE]' for optional parameter '[PARAM]' [LOCATION]. Parameter must be less than or equal to '[CHECKVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_MAN_NULL_DEF:
                    retVal = "Cannot find value for mandatory parameter '[PARAM]'. Using default value '[DEFVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_MAN_NOTLIST_NOADD_DEF:
                    retVal = "Value '[VALUE]' for mandatory parameter '[PARAM]' is not an allowed value [LOCATION]. Using default value '[DEFVALUE]'. Allowed values are: [LIST].";
                    break;

                case WARN_CONFIG_VALUE_OPT_NOTLIST_NOADD_DEF:
                    retVal = "Value '[VALUE]' for optional parameter '[PARAM]' is not an allowed value [LOCATION]. Using default value '[DEFVALUE]'. Allowed values are: [LIST].";
                    break;

                case WARN_CONFIG_VALUE_OPT_NOTLIST_NOADD_NODEF:
                    retVal = "Value '[VALUE]' for optional parameter '[PARAM]' is not an allowed value [LOCATION]. Allowed values are: [LIST].";
                    break;

                case WARN_CONFIG_VALUE_NOTLIST_ADD_CHECKFAILED_DEF:
                    retVal = "Invalid new value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Using default value '[DEFVALUE]'";
                    break;

                case WARN_CONFIG_VALUE_OPT_NOTLIST_ADD_CHECKFAILED_NODEF:
                    retVal = "Invalid new value '[VALUE]' for optional parameter '[PARAM]' [LOCATION].";
                    break;

                case WARN_CONFIG_VALUE_NULLLIST_CHECKFAILED_DEF:
                    retVal = "Invalid value '[VALUE]' for parameter '[PARAM]' [LOCATION]. Using default value '[DEFVALUE]'.";
                    break;

                case WARN_CONFIG_VALUE_OPT_NULLLIST_CHECKFAILED_NODEF:
                    retVal = "Invalid value '[VALUE]' for optional parameter '[PARAM]' [LOCATION].";
                    break;

                case INPUT_DATETIMEERROR:
                    retVal = "Invalid date format '[VALUE]'. Use: YYYY-MM-DD HH:MM:SS.";
                    break;

                case INPUT_DATETIMEFORMATERROR:
                    retVal = "Cannot convert '[VALUE]' to valid DateTime.";
                    break;

                case UNHANDLED_EXCEPTION:
                    retVal = "Error in '[FUNCTION]': [MSG]";
                    break;

                // Only codes missing from the switch reach the virtual hook, so this is the one
                // place where derived error logs add to the message table.
                default:
                    retVal = GetMessageDescr(errorcode, paramsUrl);
                    // Only the empty string counts as unknown here.
                    if (retVal == "")
                    {
                        retVal = "Unknown error.";
                    }
                    break;
            }
            return retVal;
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * builds the full message for an error code, filling the [NAME] fields from the url encoded parameters
		/// *
        public string GetMessage(int errorcode, string paramsUrl)
        {
            // The template comes first; its placeholders are then replaced in it.
            string descr = DoGetMessageDescr(errorcode, paramsUrl);
            string levelText, codeText, message;

            // A null paramsUrl fails at this check. The callers in this class pass at least the
            // empty string.
            if (paramsUrl.Length > 0)
            {
                // Reads the joined string back into key/value entries, so each key matches a
                // placeholder name.
                ozHashtable parameters = new ozHashtable();
                parameters.FromUnparsedParams(paramsUrl);
                IDictionaryEnumerator enumerator = parameters.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Each key is wrapped in square brackets and every match in the text is
                    // replaced. A key with no placeholder changes nothing, and a placeholder with
                    // no key stays. Example: key PARAM with value Port turns "parameter '[PARAM]'"
                    // into "parameter 'Port'".
                    descr = descr.Replace("[" + enumerator.Key?.ToString() + "]", (string)enumerator.Value);
                }
            }

            // The level comes from the code alone, through the virtual range checks, so a subclass
            // that overrides them moves codes between levels.
            if (IsInfo(errorcode))
            {
                levelText = "INFO";
            }
            else if (IsWarning(errorcode))
            {
                levelText = "WARNING";
            }
            else
            {
                // Any code that is neither info nor warning is labelled ERROR, including unknown
                // codes below 1800. Example: 4201 with PORT=COM1 gives "ERROR 4201: Could not find
                // a modem on port: COM1. ...". This holds only in RASError, whose IsInfo does
                // not reach the base for that code.
                levelText = "ERROR";
            }

            codeText = errorcode.ToString();
            // Example: 1801 with PARAM=Port gives "ERROR 1801: Cannot find value for mandatory
            // parameter 'Port'.".
            message = levelText + " " + codeText + ": " + descr;
            // Each new message replaces the one before, so these fields keep only the latest
            // call's result.
            LastErrorMessage = message;
            LastErrorCode = errorcode;
            return message;
        }

        /// <summary>
        /// Virtual so that a subclass can intercept these reports. The pair overloads above go
        /// straight to the three-argument Report with Logger and never come through here.
        /// </summary>
        public virtual string Report(int errorcode, string parameters)
        {
            return Report(Logger, errorcode, parameters);
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * writes the message to the logger and returns it
		/// *
        public virtual string Report(OzLogger logger, int errorcode, string parameters)
        {
            // The message is built, and LastErrorMessage set, before any logging, whether or not a
            // logger is given.
            string message = GetMessage(errorcode, parameters);

            if (logger != null)
            {
                // The logger gets the full text, including any lines after the first of an
                // UNHANDLED_EXCEPTION message.
                logger.Log(message);
            }
            else
            {
                // Marks a message that went to no logger. The prefix is only in the returned
                // string; LastErrorMessage keeps the text without it.
                message = "[ memory ]" + message;
            }

            // The shortening touches only the return value and only UNHANDLED_EXCEPTION. Example:
            // "ERROR 1999: Error in 'Run': failed" followed by a line break and stack lines
            // returns just that first line.
            if (!DisplayStackTraceOnErrors && errorcode == UNHANDLED_EXCEPTION)
            {
                // Looks only for the platform's line separator. On Windows a text that breaks
                // lines with a lone '\n' is not shortened.
                int lineEnd = message.IndexOf(Environment.NewLine);
                if (lineEnd <= -1)
                {
                    return message;
                }
                return message.Substring(0, lineEnd);
            }
            return message;
        }
	}
}

/*
 * Validates settings held in an ozHashtable. Each public CheckValue variant looks a parameter up
 * under several key spellings, records the rules in an OzValueProperties, runs the checks and
 * writes the outcome back into the same table. The short wrappers only fix the argument list of
 * the full CheckValue overload: optional or mandatory, a default, an allowed-value list and a
 * check delegate. Unless bypassBaseChecks is set, BaseChecks handles missing values, list
 * membership and the delegate, falling back to the default where one exists; with it set, the
 * delegate alone decides. The public ValueCheck methods serve as delegates; they may change
 * ParamValue and set ErrorCode and ErrorString, which CheckValue copies into the caller's
 * StringBuilder.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Text;

namespace CyneTra
{
    /// <summary>
    /// Holds no fields, so calls may come in any order; the only shared state is the ozHashtable
    /// each caller passes in, which every CheckValue call reads and updates.
    /// </summary>
    public static class OzValueValidator
    {
        /// <summary>
        /// (Name is too long) Check value with default. The value is optional.
        /// </summary>
        public static OzValueProperties CheckValueOptDef(OzLogger logger, String paramName, ozHashtable settings, Object defaultValue, StringBuilder errorBuilder = null)
        {
            // Optional with a default and ValueCheckGeneral. A missing value becomes defaultValue.
            // There is no list and the general check always passes, so any present value is kept
            // as given.
            return CheckValue(logger, paramName, settings, null, defaultValue, true, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check ValueManDef. 
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValueManDef(OzLogger logger, String paramName, ozHashtable settings, Object defaultValue, StringBuilder errorBuilder = null)
        {
            // Mandatory with ValueCheckNonEmpty. A missing key takes defaultValue, or fails with
            // no ErrorCode when the default is null. A blank value such as "  " fails the check
            // and takes the default with code 2816, or fails with 1804 when no default is given.
            return CheckValue(logger, paramName, settings, null, defaultValue, false, false, false, ValueCheckNonEmpty, false, errorBuilder);
        }

        /// <summary>
        /// Check the value no matter what. 
        /// Note that PossibleValues is used to put more parameters, and valueCheckFunction does not check any value.
        /// </summary>
        public static OzValueProperties CheckValueBypassAll(OzLogger logger, String paramName, ozHashtable settings, OzValueCheckType valueCheckFunction, StringBuilder errorBuilder = null)
        {
            // Passes no list and no default, and sets bypassBaseChecks. The delegate therefore
            // sees the raw lookup result, including null for a missing key, and its verdict alone
            // decides whether the value is kept.
            return CheckValue(logger, paramName, settings, null, null, true, false, true, valueCheckFunction, true, errorBuilder);
        }

        /// <summary>
        /// Check ValueOnOff. 
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValueOnOff(OzLogger logger, String paramName, ozHashtable settings, Boolean isOn, StringBuilder errorBuilder = null)
        {
            // The list is compared case-insensitively, so "On" or "OFF" pass and are kept as
            // written. "yes" is not listed, and because the call is optional with a default, it is
            // replaced by the default with code 2812.
            ArrayList possibleValues = new ArrayList() { "on", "off" };
            string valueString = (isOn == true) ? "on" : "off";

            return CheckValue(logger, paramName, settings, possibleValues, valueString, true, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check ValueOnOffOff. 
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValueOnOffOff(OzLogger logger, String paramName, ozHashtable settings, StringBuilder errorBuilder = null)
        {
            ArrayList possibleValues = new ArrayList() { "on", "off" };

            // Same list as CheckValueOnOff with the default fixed to "off". A missing key
            // therefore yields "off", which is then written back under the upper-case name.
            return CheckValue(logger, paramName, settings, possibleValues, "off", true, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check ValueOnOffOn. 
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValueOnOffOn(OzLogger logger, String paramName, ozHashtable settings, StringBuilder errorBuilder = null)
        {
            ArrayList possibleValues = new ArrayList() { "on", "off" };

            // Mirror of CheckValueOnOffOff, with "on" as the default.
            return CheckValue(logger, paramName, settings, possibleValues, "on", true, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check Value (Key). 
        /// The value is optional and there is no need to give a new value in case the value is not added in the ozHashtable.
        /// Name is too long. CheckValue WithKEYisOptional & No new value. => CheckValueDictKeyNoNewVal.
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValue(OzLogger logger, String paramName, ozHashtable settings, bool isOptional, StringBuilder errorBuilder = null)
        {
            // No list and no default, so a missing key stays null whatever isOptional is.
            // IfParamValueIsNull returns false only for a mandatory one, and even then sets no
            // ErrorCode.
            return CheckValue(logger, paramName, settings, null, null, isOptional, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check Value (Key).
        /// The value is optional, there is no default, and there is no need to give a new value in case the value is not added in the ozHashtable.
        /// Name is too long. CheckValue NoDefault & WithKEYisOptional & No new value. => CheckValueNoDefDictKeyNoNewVal.
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValue(OzLogger logger, String paramName, ozHashtable settings, StringBuilder errorBuilder = null)
        {
            // Optional, with no default and ValueCheckGeneral. Every present value passes, and a
            // missing one stays null with no error.
            return CheckValue(logger, paramName, settings, null, null, true, false, false, ValueCheckGeneral, false, errorBuilder);
        }

        /// <summary>
        /// Check Value (Key).
        /// Name is too long. CheckValue WithValues & WithVALUECheck & WithKEYisOptional. => CheckValueOK.
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValue(OzLogger logger, String paramName, ozHashtable settings, ArrayList possibleValues, Object defaultValue, bool isOptional, 
            OzValueCheckType valueCheckFunction, StringBuilder errorBuilder = null)
        {
            // Case-sensitivity off, no new values added, and base checks applied.
            return CheckValue(logger, paramName, settings, possibleValues, defaultValue, isOptional, false, false, valueCheckFunction, false, errorBuilder);
        }

        /// <summary>
        /// Name is too long. CheckValue IsCaseSensitive & CanAddNewValue => CheckValueAll.
        /// </summary>
        public static OzValueProperties CheckValue(OzLogger logger, String paramName, ozHashtable settings, ArrayList possibleValues, Object defaultValue, bool isOptional, 
            bool isCaseSensitive, bool canAddNewValue, OzValueCheckType valueCheckFunction, StringBuilder errorBuilder = null)
        {
            // Only bypassBaseChecks is fixed, to false.
            return CheckValue(logger, paramName, settings, possibleValues, defaultValue, isOptional, isCaseSensitive, canAddNewValue, valueCheckFunction, false, errorBuilder);
        }

        /// <summary>
        /// Check Value (Key).
        /// Returns OzValueProperties parameter
        /// </summary>
        public static OzValueProperties CheckValue(OzLogger logger, String paramName, ozHashtable settings, ArrayList possibleValues, Object defaultValue, bool isOptional, 
            bool isCaseSensitive, bool canAddNewValue, OzValueCheckType valueCheckFunction, bool bypassBaseChecks, StringBuilder errorBuilder = null)
        {
            // A fresh properties object is made on each call; everything the checks read or change
            // goes through it.
            OzValueProperties valueProperties = new OzValueProperties();
            valueProperties.Logger = logger;
            valueProperties.ParamName = paramName;

            // paramName must not be null, since it is upper-cased before any lookup. The invariant
            // culture keeps lookups and write-backs independent of the machine's locale.
            string pUpper = paramName.ToUpper(CultureInfo.InvariantCulture);

            // Lookup order is the upper-case name, the name as given, then both spellings with the
            // "OZFORM_" prefix; the first key found wins. A successful call writes back under the
            // upper-case name, so later calls for the same parameter find that entry first.
            if (settings.ContainsKey(pUpper))
                valueProperties.ParamValue = settings[pUpper];
            else if (settings.ContainsKey(paramName))
                valueProperties.ParamValue = settings[paramName];
            else if (settings.ContainsKey("OZFORM_" + pUpper))
                valueProperties.ParamValue = settings["OZFORM_" + pUpper];
            else if (settings.ContainsKey("OZFORM_" + paramName))
                valueProperties.ParamValue = settings["OZFORM_" + paramName];
            else
                valueProperties.ParamValue = null;

            // The caller's possibleValues list is stored by reference, so BaseChecks adding a new
            // value changes that same list.
            valueProperties.PossibleValues = possibleValues;
            valueProperties.DefaultValue = defaultValue;
            valueProperties.IsOptional = isOptional;
            valueProperties.IsCaseSensitive = isCaseSensitive;
            valueProperties.CanAddNewValue = canAddNewValue;
            valueProperties.ValueCheckFunciton = valueCheckFunction;
            valueProperties.BypassBaseChecks = bypassBaseChecks;

            // The location text is read only for the first two spellings. A value found under an
            // "OZFORM_" key gets an empty location.
            if (settings.ContainsKey(pUpper))
                valueProperties.LocationString = (string)settings[pUpper + "_LOCATION"];
            else if (settings.ContainsKey(paramName))
                valueProperties.LocationString = (string)settings[paramName + "_LOCATION"];
            else
                valueProperties.LocationString = "";

            // -1 means no error. Any check that sets a code of 0 or more makes its message reach
            // errorBuilder below.
            valueProperties.ErrorCode = -1;
            valueProperties.ErrorString = "";         

            // With this key present the logger is dropped. Every check then skips its Report call
            // and ErrorString stays empty, though error codes are still set.
            if (settings.ContainsKey("GUI_GENERATEDDEFAULTCONFIG"))
                valueProperties.Logger = null;

            try
            {
                // Bypass mode skips the default for a missing value and the list membership test.
                // The delegate receives null for a missing key and must deal with it itself;
                // ValueCheckGeneral and the bound checks do so.
                if (bypassBaseChecks)
                {
                    if (!valueCheckFunction(valueProperties))
                    {
                        valueProperties.ParamValue = null;
                    }
                }
                else
                {
                    // BaseChecks may already have replaced ParamValue with the default and still
                    // return true. Only a false return discards the value.
                    if (!BaseChecks(valueProperties, valueCheckFunction))
                    {
                        valueProperties.ParamValue = null;
                    }
                }
            }
            catch
            {
                // Any exception thrown by a check is swallowed here and treated like a failed
                // check, so the value is cleared and the caller never sees the exception.
                valueProperties.ParamValue = null;
            }

            // Only a surviving value is written back, under the upper-case key. On failure the
            // earlier entry in settings is left as it was.
            if (valueProperties.ParamValue != null)
                settings.SetVal(paramName.ToUpper(CultureInfo.InvariantCulture), valueProperties.GetStringParamValue);

            // The properties are stored on every call, failed or not, under the upper-case name
            // with "_PROPERTIES" appended.
            settings.SetVal(paramName.ToUpper(CultureInfo.InvariantCulture) + "_PROPERTIES", valueProperties);

            // Codes are also set when a default replaced a bad value, for example 2812 for an
            // unlisted optional value. The builder can therefore collect a message even when the
            // call returned a usable value.
            if (errorBuilder != null && valueProperties.ErrorCode >= 0)
            {
                errorBuilder.Append(string.Format("{0}: {1}", valueProperties.ErrorCode, valueProperties.ErrorString));
            }

            return valueProperties;
        }

        /// <summary>
        /// Always passes. It only supplies the default for a null value, which matters in bypass
        /// mode, because BaseChecks never calls a delegate with a null value.
        /// </summary>
        public static bool ValueCheckGeneral(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null)
            {
                valueProperties.ParamValue = valueProperties.DefaultValue;
            }

            return true;
        }

        /// <summary>
        /// Always returns true and sets no code. A value that is missing or not parseable as an
        /// address, such as "abc", is silently replaced by the default. If both value and default
        /// are null, ToString throws, and CheckValue's catch clears the value.
        /// </summary>
        public static bool ValueCheckIp(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null)
            {
                valueProperties.ParamValue = valueProperties.DefaultValue;
            }

            System.Net.IPAddress ipAddress;
            if (!IPAddress.TryParse(valueProperties.ParamValue.ToString(), out ipAddress))
            {
                valueProperties.ParamValue = valueProperties.DefaultValue;
            }

            return true;
        }

        /// <summary>
        /// Fails for null, or for text that is empty after trimming whitespace; "  x " passes.
        /// </summary>
        public static bool ValueCheckNonEmpty(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null || (valueProperties.GetStringParamValue.Trim().Length == 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires exactly two characters after trimming, each a hexadecimal digit in either case.
        /// " 5C " passes, "5g" fails on its second character, and "abc" fails on length.
        /// </summary>
        public static bool ValueCheckHexChar(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null || (valueProperties.GetStringParamValue.Trim().Length != 2))
            {
                return false;
            }

            string str = valueProperties.GetStringParamValue.Trim();

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                if ( 
                        !(
                            c.Between('0', '9') || 
                            c.Between('a', 'f') || 
                            c.Between('A', 'F')
                         )
                   )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Like ValueCheckHexChar, but allows any even length. "A1b2" passes and "A1b" fails on
        /// length. An empty or all-blank value passes, since zero is even and the loop never runs.
        /// </summary>
        public static bool ValueCheckHexString(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null || (valueProperties.GetStringParamValue.Trim().Length % 2 != 0))
            {
                return false;
            }

            string str = valueProperties.GetStringParamValue.Trim();

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                if (
                        !(
                            c.Between('0', '9') || 
                            c.Between('a', 'f') ||
                            c.Between('A', 'F')
                         )
                   )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes only when the name resolves through System.Net.Dns, so the result depends on the
        /// network at check time and the call can block. The failure codes separate a lookup
        /// failure (1810) from an argument the resolver rejects (1811) and anything else (1999).
        /// </summary>
        public static bool ValueCheckHost(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null)
            {
                return false;
            }

            try
            {
                System.Net.Dns.GetHostEntry(valueProperties.GetStringParamValue);
            }
            catch (Exception e)
            {
                if (e is SocketException)
                {
                    valueProperties.ErrorCode = 1810;
                    if (valueProperties.Logger != null)
                    {
                        // This check assigns ErrorString instead of appending to it, and its
                        // report names the section from LocationString.
                        valueProperties.ErrorString = System.Environment.NewLine +
                            valueProperties.Logger.Error.Report(
                            valueProperties.ErrorCode,
                            "HOSTNAME", valueProperties.GetStringParamValue,
                            "PARAM", valueProperties.ParamName,
                            "SECTIONNAME", "SMSC (" + valueProperties.LocationString + ")"
                        );
                    }
                }
                else if (e is ArgumentException)
                {
                    valueProperties.ErrorCode = 1811;
                    if (valueProperties.Logger != null)
                    {
                        valueProperties.ErrorString = System.Environment.NewLine +
                            valueProperties.Logger.Error.Report(
                            valueProperties.ErrorCode,
                            "HOSTNAME", valueProperties.GetStringParamValue,
                            "PARAM", valueProperties.ParamName,
                            "SECTIONNAME", "SMSC (" + valueProperties.LocationString + ")"
                        );
                    }
                }
                else
                {
                    valueProperties.ErrorCode = 1999;
                    if (valueProperties.Logger != null)
                    {
                        valueProperties.ErrorString = System.Environment.NewLine +
                            valueProperties.Logger.Error.Report(valueProperties.ErrorCode, "FUNCTION", "ValueCheckHost", "MSG", e.ToString());
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes only when the text contains a question mark anywhere; null fails.
        /// </summary>
        public static bool ValueCheckContainsQMark(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null || valueProperties.GetStringParamValue.IndexOf("?") < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Regex.Match is not anchored, so the scheme, colon and two slashes may appear anywhere in
        /// the text, not only at its start. The scheme must be lower-case "http" or "https", since
        /// no ignore-case option is given.
        /// </summary>
        public static bool ValueCheckUrl(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null)
                return false;

            Match m = Regex.Match(valueProperties.GetStringParamValue, @"https?[:][/][/].*");

            return m.Success;
        }

        /// <summary>
        /// Passes a missing value, or one of at most one character after trimming; " a " passes and
        /// "ab" fails.
        /// </summary>
        public static bool ValueCheckLengthOneOrNull(OzValueProperties valueProperties)
        {
            if (valueProperties.ParamValue == null || valueProperties.GetStringParamValue.Trim().Length < 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the exact layout of a four-digit year, two-digit month and day, then 24-hour
        /// time with seconds. The null provider means the current culture. Only FormatException is
        /// reported, as 1812; other exceptions go to CheckValue's catch.
        /// </summary>
        public static bool ValueCheckDateTime(OzValueProperties valueProperties)
        {
            try
            {
                DateTime dateTime = DateTime.ParseExact(valueProperties.GetStringParamValue, "yyyy-MM-dd HH:mm:ss", null);

                return true;
            }
            catch (FormatException)
            {
                valueProperties.ErrorCode = 1812;
                if (valueProperties.Logger != null)
                {
                    valueProperties.ErrorString = System.Environment.NewLine +
                        valueProperties.Logger.Error.Report(
                        1812,
                        "VALUE", valueProperties.GetStringParamValue
                    );
                }
                return false;
            }
        }

        /// <summary>
        /// The value is a format string, not a date. It is accepted when DateTime.MinValue,
        /// formatted with it, parses back with the same format. Any exception, including an invalid
        /// pattern, gives false with no error code.
        /// </summary>
        public static bool ValueCheckDateTimeFormatLazy(OzValueProperties valueProperties)
        {
            try
            {
                string dateTimeFormat = valueProperties.GetStringParamValue;

                DateTime timeMin = DateTime.MinValue;
                DateTime.ParseExact(timeMin.ToString(dateTimeFormat), dateTimeFormat, null);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Round-trips the current time through the format and compares hour, minute, month and
        /// day. ParseExact fills a missing date with today, so "HH:mm" passes. "yyyy-MM-dd" parses
        /// to midnight and fails unless the check runs at 00:00.
        /// </summary>
        public static bool ValueCheckDateTimeFormat(OzValueProperties valueProperties)
        {
            try
            {
                DateTime nowTime = DateTime.Now;
                DateTime checkTime = DateTime.ParseExact(nowTime.ToString(valueProperties.GetStringParamValue), valueProperties.GetStringParamValue, null);

                if (nowTime.Hour == checkTime.Hour &&
                    nowTime.Minute == checkTime.Minute &&
                    nowTime.Month == checkTime.Month &&
                    nowTime.Day == checkTime.Day)
                {
                    return true;
                }
                else
                {
                    // A mismatch is turned into FormatException so that it shares the 1813
                    // handling below.
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                // 1813 covers both a pattern the parser rejects and a round trip that does not
                // match.
                valueProperties.ErrorCode = 1813;
                if (valueProperties.Logger != null)
                {
                    // The report gives the format text as it was written.
                    valueProperties.ErrorString = System.Environment.NewLine +
                        valueProperties.Logger.Error.Report(
                        1813,
                        "VALUE", valueProperties.GetStringParamValue
                    );
                }
                return false;
            }
        }

        /// <summary>
        /// Convert.ToInt32 accepts numbers and numeric strings, and converts null to 0, so a null
        /// value passes. "12" passes; "abc", or a number beyond the int range, fails with 1805,
        /// which is appended to any earlier text.
        /// </summary>
        public static bool ValueCheckInt32Error(OzValueProperties valueProperties)
        {
            try
            {
                System.Convert.ToInt32(valueProperties.ParamValue);                
            }
            catch
            {
                valueProperties.ErrorCode = 1805;
                if (valueProperties.Logger != null)
                {
                    valueProperties.ErrorString += System.Environment.NewLine +
                        valueProperties.Logger.Error.Report(
                        valueProperties.Logger,
                        valueProperties.ErrorCode,
                        "VALUE", valueProperties.ParamValue.ToString(),
                        "PARAM", valueProperties.ParamName,
                        "LOCATION", valueProperties.LocationString
                    );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-numeric value such as "1a" just makes TryParse return false and sets no code. The
        /// catch with 2801 is reached only when the try block itself throws.
        /// </summary>
        public static bool ValueCheckInt32Warning(OzValueProperties valueProperties)
        {
            try
            {
                int parsedNum = -1;
                return int.TryParse(valueProperties.ParamValue.ToString(), out parsedNum);
            }
            catch
            {
                valueProperties.ErrorCode = 2801;
                if (valueProperties.Logger != null)
                {
                    valueProperties.ErrorString += System.Environment.NewLine +
                        valueProperties.Logger.Error.Report(
                        valueProperties.Logger,
                        valueProperties.ErrorCode, 
                        "VALUE", valueProperties.ParamValue.ToString(), 
                        "PARAM", valueProperties.ParamName, 
                        "LOCATION", valueProperties.LocationString
                    );
                }
                
                return false;
            }
        }

        /// <summary>
        /// Bound checks for use with the full CheckValue and bypassBaseChecks set, not with
        /// CheckValueBypassAll, which passes no list: the bound is PossibleValues[0] and a failing
        /// value is replaced by the default when there is one.
        /// </summary>
        public static bool ValueCheckBypassInt32Greater(OzValueProperties valueProperties)
        {
            // The value must be strictly greater than the bound.
            return ValueCheckBypassInt32Must(valueProperties, "MUSTG");
        }

        public static bool ValueCheckBypassInt32GreaterEqual(OzValueProperties valueProperties)
        {
            // The value must be greater than or equal to the bound.
            return ValueCheckBypassInt32Must(valueProperties, "MUSTGE");
        }

        public static bool ValueCheckBypassInt32Less(OzValueProperties valueProperties)
        {
            // The value must be strictly less than the bound.
            return ValueCheckBypassInt32Must(valueProperties, "MUSTL");
        }

        public static bool ValueCheckBypassInt32LessEqual(OzValueProperties valueProperties)
        {
            // The value must be less than or equal to the bound.
            return ValueCheckBypassInt32Must(valueProperties, "MUSTLE");
        }
        //To set OzValueProperties between Min and Max
        //This function uses above bypassint32 function
        public static bool ValueCheckBypassInt32MinMax(OzValueProperties valueProperties)
        {
            // Needs at least two entries: PossibleValues[0] is the lower bound and [1] the upper,
            // both inclusive. Each bound is wrapped in a one-item list, because
            // ValueCheckBypassInt32Must always compares against element 0.
            bool bRetVal = true;
            ArrayList MinArrayList = new ArrayList() { valueProperties.PossibleValues[0] };
            ArrayList MaxArrayList = new ArrayList() { valueProperties.PossibleValues[1] };
            ArrayList saveArrayList = valueProperties.PossibleValues;
            valueProperties.PossibleValues = MinArrayList;
            // The & operator evaluates both checks, so the upper check runs even after the lower
            // one fails, and it sees any default the lower check put in. For bounds 1 and 10,
            // value 15 and default 5: 15 >= 1 passes, 15 <= 10 fails, the value becomes 5 with
            // code 2808, and the result is true.
            bRetVal = bRetVal & ValueCheckBypassInt32Must(valueProperties, "MUSTGE");
            valueProperties.PossibleValues = MaxArrayList;
            bRetVal = bRetVal & ValueCheckBypassInt32Must(valueProperties, "MUSTLE");
            // The list must be restored because CheckValue stores this same properties object,
            // list included, in settings afterwards.
            valueProperties.PossibleValues = saveArrayList; //Restore the former PossibleValues

            return bRetVal;
        }

        //must : MUSTG, MUSTL, MUSTGE, MUSTLE
        private static bool ValueCheckBypassInt32Must(OzValueProperties valueProperties, string must)
        {
            //If 'must' doesn't match with MUSTG, MUSTL, MUSTLE, MUSTGE, it's set to MUSTG
            if (!(must == "MUSTG" || must == "MUSTL" || must == "MUSTGE" || must == "MUSTLE"))
            {
                must = "MUSTG";
            }

            // Stays false on every failure path, so the finally block below decides between taking
            // the default and reporting.
            bool checkRet = false;

            if (valueProperties.ParamValue == null)
            {
                // A missing value is decided as in BaseChecks: the default if there is one,
                // otherwise false only when mandatory. No bound is compared and no code is set.
                return IfParamValueIsNull(valueProperties);                                    
            }

            try
            {
                bool errorFlag = false;
                try
                {
                   // This first conversion only tests the value. A failure is logged as 2801, but
                   // the finally block then overwrites ErrorCode with the code for the comparison
                   // kind, so ErrorString ends up holding both reports.
                   System.Convert.ToInt32(valueProperties.ParamValue);
                }
                catch
                {                    
                    valueProperties.ErrorCode = 2801;
                    if (valueProperties.Logger != null)
                    {
                        valueProperties.ErrorString += System.Environment.NewLine +
                            valueProperties.Logger.Error.Report(
                            valueProperties.Logger,
                            valueProperties.ErrorCode,
                            "VALUE", valueProperties.ParamValue.ToString(),
                            "PARAM", valueProperties.ParamName,
                            "LOCATION", valueProperties.LocationString
                        );
                    }
                    errorFlag = true;
                }

                if (!errorFlag)
                {
                    // Both sides are converted again, and the bound is PossibleValues[0], so the
                    // list must not be empty. For example, MUSTG with bound "0" and value "-3"
                    // compares -3 > 0 and fails.
                    switch (must)
                    {
                        case "MUSTG":
                            if (System.Convert.ToInt32(valueProperties.ParamValue) > System.Convert.ToInt32(valueProperties.PossibleValues[0]))
                                checkRet = true;
                            break;

                        case "MUSTL":
                            if (System.Convert.ToInt32(valueProperties.ParamValue) < System.Convert.ToInt32(valueProperties.PossibleValues[0]))
                                checkRet = true;
                            break;

                        case "MUSTGE":
                            if (System.Convert.ToInt32(valueProperties.ParamValue) >= System.Convert.ToInt32(valueProperties.PossibleValues[0]))
                                checkRet = true;
                            break;

                        case "MUSTLE":
                            if (System.Convert.ToInt32(valueProperties.ParamValue) <= System.Convert.ToInt32(valueProperties.PossibleValues[0]))
                                checkRet = true;
                            break;

                        default:
                            break;
                    }
                }
            }
            catch
            {
                // Reached, for example, when the bound itself cannot be converted. The report then
                // names the possible values with a "SourceCode" location instead of the setting's
                // location.
                valueProperties.ErrorCode = 2801;
                if (valueProperties.Logger != null)
                {
                    valueProperties.ErrorString += System.Environment.NewLine +
                        valueProperties.Logger.Error.Report(
                        valueProperties.Logger,
                        valueProperties.ErrorCode,
                        "VALUE", valueProperties.PossibleValues[0].ToString(),
                        "PARAM", "possible values of " + valueProperties.ParamName,
                        "LOCATION", "SourceCode"
                    );
                }
            }
            finally
            {
                // Runs after the try or the catch, so every failed comparison ends here. With a
                // default, the value is replaced and the result turns true, without the default
                // being compared to the bound. For example, MUSTG, bound 0, value -3 and default 1
                // gives 1 with code 2802.
                if (!checkRet)
                {
                    if (valueProperties.DefaultValue != null)
                    {
                        switch (must)
                        {
                            case "MUSTG":
                                valueProperties.ErrorCode = 2802;
                                break;

                            case "MUSTGE":
                                valueProperties.ErrorCode = 2804;
                                break;

                            case "MUSTL":
                                valueProperties.ErrorCode = 2806;
                                break;

                            case "MUSTLE":
                                valueProperties.ErrorCode = 2808;
                                break;

                            default:
                                break;
                        }

                        if (valueProperties.Logger != null)
                        {
                            valueProperties.ErrorString += System.Environment.NewLine +
                                valueProperties.Logger.Error.Report(
                                valueProperties.Logger,
                                valueProperties.ErrorCode,
                                "VALUE", valueProperties.ParamValue.ToString(),
                                "PARAM", valueProperties.ParamName,
                                "LOCATION", valueProperties.LocationString,
                                "CHECKVALUE", valueProperties.PossibleValues[0].ToString(),
                                "DEFVALUE", valueProperties.DefaultValue.ToString()
                            );
                        }

                        valueProperties.ParamValue = valueProperties.DefaultValue;
                        checkRet = true;
                    }
                    else
                    {
                        // Without a default the result stays false, which makes CheckValue clear
                        // the value. A mandatory setting gets 1806, 1807, 1808 or 1809 for G, GE,
                        // L and LE; an optional one gets 2803, 2805, 2807 or 2809 in the same
                        // order.
                        if (!valueProperties.IsOptional)
                        {
                            switch (must)
                            {
                                case "MUSTG":
                                    valueProperties.ErrorCode = 1806;
                                    break;

                                case "MUSTGE":
                                    valueProperties.ErrorCode = 1807;
                                    break;

                                case "MUSTL":
                                    valueProperties.ErrorCode = 1808;
                                    break;

                                case "MUSTLE":
                                    valueProperties.ErrorCode = 1809;
                                    break;

                                default:
                                    break;
                            }

                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    valueProperties.ErrorCode,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LOCATION", valueProperties.LocationString,
                                    "CHECKVALUE", valueProperties.PossibleValues[0].ToString()
                                );
                            }                            
                        }
                        else
                        {
                            switch (must)
                            {
                                case "MUSTG":
                                    valueProperties.ErrorCode = 2803;
                                    break;

                                case "MUSTGE":
                                    valueProperties.ErrorCode = 2805;
                                    break;

                                case "MUSTL":
                                    valueProperties.ErrorCode = 2807;
                                    break;

                                case "MUSTLE":
                                    valueProperties.ErrorCode = 2809;
                                    break;

                                default:
                                    break;
                            }

                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    valueProperties.ErrorCode,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LOCATION", valueProperties.LocationString,
                                    "CHECKVALUE", valueProperties.PossibleValues[0].ToString()
                                );
                            }
                        }
                        checkRet = false;
                    }
                }
            }

            return checkRet;
        }

        /// <summary>
        /// Decides a missing value without setting any code or message. A non-null default is taken
        /// and passes. With no default, a mandatory setting fails and an optional one passes with
        /// the value still null.
        /// </summary>
        private static bool IfParamValueIsNull(OzValueProperties valueProperties)
        {
            if (!valueProperties.IsOptional)
            {
                if (valueProperties.DefaultValue != null)
                {
                    valueProperties.ParamValue = valueProperties.DefaultValue;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (valueProperties.DefaultValue != null)
                {
                    valueProperties.ParamValue = valueProperties.DefaultValue;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run in this order: missing value, list membership, then the delegate. A listed
        /// value returns at once without the delegate. The delegate runs only when the value is
        /// unlisted but CanAddNewValue is set, or when there is no list.
        /// </summary>
        private static bool BaseChecks(OzValueProperties valueProperties, OzValueCheckType valueCheckFunction)
        {
            // ParamValue is not available
            if (valueProperties.ParamValue == null)
            {
                return IfParamValueIsNull(valueProperties);
            }
            
            ArrayList checkValues;
            object paramValueUpperForInvariantCulture;

            // Case-insensitive matching compares invariant upper-case strings on both sides, so
            // type differences vanish and the int 5 matches "5". The other branch compares raw
            // objects with Equals, where 5 and "5" differ, and so do "on" and "ON".
            if (!valueProperties.IsCaseSensitive && valueProperties.PossibleValues != null && valueProperties.PossibleValues.Count > 0)
            {
                paramValueUpperForInvariantCulture = valueProperties.ParamValue.ToString().ToUpper(CultureInfo.InvariantCulture);
                checkValues = new ArrayList();

                foreach (var value in valueProperties.PossibleValues)
                {
                    checkValues.Add(value.ToString().ToUpper(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                paramValueUpperForInvariantCulture = valueProperties.ParamValue;
                checkValues = valueProperties.PossibleValues;
            }

            // An empty list is handled the same way as no list.
            if (checkValues != null && checkValues.Count > 0)
            {
                // if the value is not in the list of possible values
                if (!checkValues.Contains(paramValueUpperForInvariantCulture) && 
                    !valueProperties.CanAddNewValue)
                {                    
                    // The outcome for an unlisted value that cannot be added is 2811 (mandatory,
                    // default taken), 1802 (mandatory, fails), 2812 (optional, default taken) or
                    // 2813 (optional, fails). The default replaces the value even when the default
                    // is itself not in the list.
                    if (!valueProperties.IsOptional)
                    {
                        if (valueProperties.DefaultValue != null)
                        {
                            valueProperties.ErrorCode = 2811;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    2811,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "DEFVALUE", valueProperties.DefaultValue.ToString(),
                                    "LIST", valueProperties.ListPossibleValues(),
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            valueProperties.ParamValue = valueProperties.DefaultValue;
                        }
                        else
                        {
                            valueProperties.ErrorCode = 1802;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    1802,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LIST", valueProperties.ListPossibleValues(),
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            return false;
                        }
                    }
                    else
                    {
                        if (valueProperties.DefaultValue != null)
                        {
                            valueProperties.ErrorCode = 2812;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    2812,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "DEFVALUE", valueProperties.DefaultValue.ToString(),
                                    "LIST", valueProperties.ListPossibleValues(),
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            valueProperties.ParamValue = valueProperties.DefaultValue;
                        }
                        else
                        {
                            valueProperties.ErrorCode = 2813;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    2813,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LIST", valueProperties.ListPossibleValues(),
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    // At this point the value is either listed, or unlisted with CanAddNewValue
                    // set.
                    if (checkValues.Contains(paramValueUpperForInvariantCulture))
                    {
                        return true;
                    }

                    // An unlisted value must pass the delegate. On failure it takes the default
                    // with 2814, or fails with 2955 (optional) or 1803 (mandatory). On success the
                    // raw, non-upper-cased value is added to the caller's list, so {"A","B"} with
                    // value "c" becomes {"A","B","c"} for any later call that reuses the list.
                    if (!valueCheckFunction(valueProperties))
                    {
                        if (valueProperties.DefaultValue != null)
                        {
                            valueProperties.ErrorCode = 2814;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    2814,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "DEFVALUE", valueProperties.DefaultValue.ToString(),
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            valueProperties.ParamValue = valueProperties.DefaultValue;
                        }
                        else
                        {
                            if (valueProperties.IsOptional)
                            {
                                valueProperties.ErrorCode = 2955;
                                if (valueProperties.Logger != null)
                                {
                                    valueProperties.ErrorString += System.Environment.NewLine +
                                        valueProperties.Logger.Error.Report(
                                        valueProperties.Logger,
                                        2955,
                                        "VALUE", valueProperties.ParamValue.ToString(),
                                        "PARAM", valueProperties.ParamName,
                                        "LOCATION", valueProperties.LocationString
                                    );
                                }
                                return false;
                            }
                            else
                            {
                                valueProperties.ErrorCode = 1803;
                                if (valueProperties.Logger != null)
                                {
                                    valueProperties.ErrorString += System.Environment.NewLine +
                                        valueProperties.Logger.Error.Report(
                                        valueProperties.Logger,
                                        1803,
                                        "VALUE", valueProperties.ParamValue.ToString(),
                                        "PARAM", valueProperties.ParamName,
                                        "LOCATION", valueProperties.LocationString
                                    );
                                }
                                return false;
                            }
                        }
                    }
                    else
                    {
                        //add new value to the possible values
                        valueProperties.PossibleValues.Add(valueProperties.ParamValue);
                    }
                }
            }
            else
            {
                // With no list the delegate decides. On failure the default is taken with 2816;
                // otherwise the value fails with 2817 (optional) or 1804 (mandatory).
                if (!valueCheckFunction(valueProperties))
                {
                    if (valueProperties.DefaultValue != null)
                    {
                        valueProperties.ErrorCode = 2816;
                        if (valueProperties.Logger != null)
                        {
                            valueProperties.ErrorString += System.Environment.NewLine +
                                valueProperties.Logger.Error.Report(
                                valueProperties.Logger,
                                2816,
                                "VALUE", valueProperties.ParamValue.ToString(),
                                "PARAM", valueProperties.ParamName,
                                "DEFVALUE", valueProperties.DefaultValue.ToString(),
                                "LOCATION", valueProperties.LocationString
                            );
                        }
                        valueProperties.ParamValue = valueProperties.DefaultValue;
                    }
                    else
                    {
                        if (valueProperties.IsOptional)
                        {
                            valueProperties.ErrorCode = 2817;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    2817,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            return false;
                        }
                        else
                        {
                            valueProperties.ErrorCode = 1804;
                            if (valueProperties.Logger != null)
                            {
                                valueProperties.ErrorString += System.Environment.NewLine +
                                    valueProperties.Logger.Error.Report(
                                    valueProperties.Logger,
                                    1804,
                                    "VALUE", valueProperties.ParamValue.ToString(),
                                    "PARAM", valueProperties.ParamName,
                                    "LOCATION", valueProperties.LocationString
                                );
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }

            // Reached after a default replaced the value, or after a new value was added to the
            // list; both count as success.
            return true;
        }
    }
}

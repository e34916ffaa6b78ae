/*
 * Validates one named configuration parameter at a time and falls back to a default when the
 * parameter is missing or rejected. Each call looks the parameter up in an OzHashtable of
 * settings, checks it against an optional list of allowed values and a pluggable check delegate,
 * then writes the accepted value back. Every public shortcut funnels into the full CheckValue
 * overload, which fills an OzNGValueProperties object and runs either BaseChecks or the delegate
 * alone. It then stores the value under the upper-case name and the properties under
 * NAME_PROPERTIES. The ValueCheck* delegates read and may replace ParamValue, set ErrorCode and
 * ErrorString on that shared object, and report through OzNGErrorLog only when a logger is
 * present.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;


//OzValidator
namespace Ozeki
{

  public static class OzValidator_NGValue
  {

    //========================================================================
    //   PUBLIC FUNCTIONS
    //========================================================================

    //----- OPTIONAL, GENERAL CHECKING, DEFAULT VALUE -----
    public static OzNGValueProperties CheckValueOptDef(OzLogSource logger,
      string paramName, OzHashtable settings, object defaultValue, StringBuilder errorBuilder = null)
    {
      // Optional parameter with no allowed-value list: a missing value becomes defaultValue
      // through BaseChecks, and ValueCheckGeneral accepts any value that is present.
      return CheckValue(logger, paramName, settings, possibleValues: null,
        defaultValue: defaultValue, isOptional: true, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- MANDATORY, NON-EMPTY, DEFAULT VALUE -----
    public static OzNGValueProperties CheckValueManDef(OzLogSource logger,
      string paramName, OzHashtable settings, object defaultValue, StringBuilder errorBuilder = null)
    {
      // Mandatory variant: a missing value still takes defaultValue, but a blank or
      // whitespace-only value fails ValueCheckNonEmpty, so a non-null defaultValue replaces it
      // with code 2816 and a null one rejects it with code 1804.
      return CheckValue(logger, paramName, settings, possibleValues: null,
        defaultValue: defaultValue, isOptional: false, isCaseSensitive: false,  canAddNewValue: false, 
        valueCheckFunction: ValueCheckNonEmpty,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- BYPASS, NO BASE, NO DEFAULT VALUE -----
    public static OzNGValueProperties CheckValueBypassAll(OzLogSource logger, 
      string paramName, OzHashtable settings, OzNGValueCheckType valueCheckFunction, StringBuilder errorBuilder = null)
    {
      // Skips BaseChecks entirely, so optional, default and allowed-list handling are left to
      // valueCheckFunction; with no default, a false result just leaves the parameter unsaved.
      return CheckValue(logger, paramName, settings, possibleValues: null, 
        defaultValue: null, isOptional: true, isCaseSensitive: false, canAddNewValue: true, 
        valueCheckFunction: valueCheckFunction,
        bypassBaseChecks: true, errorBuilder);
    }
  

    //----- ON/OFF, DEFAULT VALUE FROM isOn, CASE INSENSITIVE -----
    public static OzNGValueProperties CheckValueOnOff(OzLogSource logger,
      string paramName, OzHashtable settings, bool isOn, StringBuilder errorBuilder = null)
    {
      // A fresh list per call; BaseChecks compares it case-insensitively, so "On" or "OFF" are
      // accepted, while any other text is replaced by the default with error code 2812 because the
      // parameter is optional.
      ArrayList list = new ArrayList { "on", "off" };

      string passedValue;
      // isOn only picks the default: true gives "on", false gives "off".
      if (isOn)
        passedValue = "on";
      else
        passedValue = "off";

      return CheckValue(logger, paramName, settings, possibleValues: list,
        defaultValue: passedValue, isOptional: true, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- ON/OFF, "OFF" AS DEFAULT VALUE, CASE INSENSITIVE -----
    public static OzNGValueProperties CheckValueOnOffOff(OzLogSource logger,
      string paramName, OzHashtable settings, StringBuilder errorBuilder = null)
    {
      // Same as CheckValueOnOff with isOn false: missing or unrecognized text ends up as "off".
      ArrayList list = new ArrayList { "on", "off" };

      return CheckValue(logger, paramName, settings, possibleValues: list,
        defaultValue: "off", isOptional: true, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- ON/OFF, "ON" AS DEFAULT VALUE, CASE INSENSITIVE -----
    public static OzNGValueProperties CheckValueOnOffOn(OzLogSource logger,
      string paramName, OzHashtable settings, StringBuilder errorBuilder = null)
    {
      // Same as CheckValueOnOff with isOn true: missing or unrecognized text ends up as "on".
      ArrayList list = new ArrayList { "on", "off" };

      return CheckValue(logger, paramName, settings, possibleValues: list,
        defaultValue: "on", isOptional: true, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- GENERAL FUNCTION, NO DEFAULT VALUE, CASE INSENSITIVE -----
    public static OzNGValueProperties CheckValue(OzLogSource logger,
      string paramName, OzHashtable settings, bool isOptional, StringBuilder errorBuilder = null)
    {
      // No list and no default: a missing optional value stays null and is not saved, while a
      // missing mandatory one makes BaseChecks return false.
      return CheckValue(logger, paramName, settings, possibleValues: null, 
        defaultValue: null, isOptional, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- GENERAL FUNCTION, OPTIONAL, NO DEFAULT VALUE, CASE INSENSITIVE -----
    public static OzNGValueProperties CheckValue(OzLogSource logger, 
      string paramName, OzHashtable settings, StringBuilder errorBuilder = null)
    {
      // Like the overload above with isOptional true, so a missing value is never rejected; only
      // present values are written back.
      return CheckValue(logger, paramName, settings, possibleValues: null, 
        defaultValue: null, isOptional: true, isCaseSensitive: false, canAddNewValue: false,
        valueCheckFunction: ValueCheckGeneral,
        bypassBaseChecks: false, errorBuilder);
    }

    //----- GENERAL FUNCTION, CASE INSENSITIVE, NO ADD NEW VALUE -----
    public static OzNGValueProperties CheckValue(OzLogSource logger,
      string paramName, OzHashtable settings, ArrayList possibleValues, 
      object defaultValue, bool isOptional, OzNGValueCheckType valueCheckFunction, StringBuilder errorBuilder = null)
    {
      // Fills in case-insensitive comparison and disallows new values for callers that supply
      // their own list, default and check delegate.
      return CheckValue(logger, paramName, settings, possibleValues, defaultValue, 
        isOptional, isCaseSensitive: false,  canAddNewValue: false,
        valueCheckFunction, bypassBaseChecks: false, errorBuilder);
    }

    //----- GENERAL FUNCTION, NO BYPASS -----
    public static OzNGValueProperties CheckValue(OzLogSource logger,
      string paramName, OzHashtable settings, 
      ArrayList possibleValues, object defaultValue, 
      bool isOptional, bool isCaseSensitive, bool canAddNewValue, OzNGValueCheckType valueCheckFunction, 
      StringBuilder errorBuilder = null)
    {
      // Passes everything through with bypassBaseChecks false, so BaseChecks always runs on this
      // route.
      return CheckValue(logger, paramName, settings, possibleValues, defaultValue, 
        isOptional, isCaseSensitive, canAddNewValue, valueCheckFunction, bypassBaseChecks: false, errorBuilder);
    }

    //----- FUNCTION FOR YOU TO CALL -----
    /// <summary>
    /// Evaluate NG parameter.
    /// </summary>
    /// <param name="logger">Source of your logs.</param>
    /// <param name="paramName">Name of parameter.</param>
    /// <param name="settings">Parameters and their values.</param>
    /// <param name="possibleValues">List of possible (acceptable) values.</param>
    /// <param name="defaultValue">Value used when the parameter is missing or not acceptable.</param>
    /// <param name="isCaseSensitive">If true: values are case-sensitive.</param>
    public static OzNGValueProperties CheckValue(OzLogSource logger,
      string paramName, OzHashtable settings, 
      ArrayList possibleValues, object defaultValue, 
      bool isOptional, bool isCaseSensitive, bool canAddNewValue, 
      OzNGValueCheckType valueCheckFunction, bool bypassBaseChecks, 
      StringBuilder errorBuilder = null)
    {
      //========================================================================
      //   BUILD PROPERTIES STRUCTURE
      //========================================================================
      OzNGValueProperties valueProperties = new OzNGValueProperties
      {
        Logger = logger,
        ParamName = paramName
      };


      //----------------------------------------------
      //---   GET VALUES FROM SETTINGS   ---
      //----------------------------------------------

      //----- GET PARAM VALUE OR NULL -----
      string paramNameUpper = paramName.ToUpper(CultureInfo.InvariantCulture);
      //  Param is from SDK or paramName is already uppercase
      if (settings.ContainsKey(paramNameUpper))
      {
        // Lookup order is NAME, name as given, OZFORM_NAME, then OZFORM_name, and the first hit
        // wins; e.g. paramName "port" tries "PORT", "port", "OZFORM_PORT", then "OZFORM_port".
        // Because the result is saved under "PORT", a value found only under a form key is copied
        // to the plain upper-case key.
        valueProperties.ParamValue = settings[paramNameUpper];
      }
      //  Param's name as given
      else if (settings.ContainsKey(paramName))
      {
        valueProperties.ParamValue = settings[paramName];
      }
      //  Param is from form and is prefixed with "OZFORM_"
      else if (settings.ContainsKey("OZFORM_" + paramNameUpper))
      {
        valueProperties.ParamValue = settings["OZFORM_" + paramNameUpper];
      }
      //  Param's name as given and is prefixed with "OZFORM_"
      else if (settings.ContainsKey("OZFORM_" + paramName))
      {
        valueProperties.ParamValue = settings["OZFORM_" + paramName];
      }
      else
      {
        // No key matched; the checks treat null as missing and may substitute the default.
        valueProperties.ParamValue = null;
      }


      //--- INITIALIZE NG PARAM PROPERTIES ---
      valueProperties.PossibleValues = possibleValues;
      valueProperties.DefaultValue = defaultValue;
      valueProperties.IsOptional = isOptional;
      valueProperties.IsCaseSensitive = isCaseSensitive;
      valueProperties.CanAddNewValue = canAddNewValue;
      valueProperties.ValueCheckFunciton = valueCheckFunction;
      // BypassBaseChecks is recorded so that readers of NAME_PROPERTIES can see it; the branch
      // below uses the method parameter itself.
      valueProperties.BypassBaseChecks = bypassBaseChecks;

      //--- PARAM LOCATION ---
      if (settings.ContainsKey(paramNameUpper))
      {
        // Location comes from a companion "<key>_LOCATION" entry for the two plain key forms only;
        // a value found under an OZFORM_ key gets an empty location string.
        valueProperties.LocationString = (string)settings[paramNameUpper + "_LOCATION"];
      }
      else if (settings.ContainsKey(paramName))
      {
        valueProperties.LocationString = (string)settings[paramName + "_LOCATION"];
      }
      else
      {
        valueProperties.LocationString = "";
      }

      //--- PREPAIR FOR ERRORS ---
      valueProperties.ErrorCode = -1;
      // ErrorCode -1 means nothing was reported, and the checks overwrite it; the errorBuilder
      // step only appends once it is zero or more. ErrorString starts empty because most checks
      // append to it with +=.
      valueProperties.ErrorString = "";

      //--- DO NOT LOG IN GUI ---
      if (settings.ContainsKey("GUI_GENERATEDDEFAULTCONFIG"))
      {
        // Clearing the logger makes every check skip its OzNGErrorLog report, so ErrorCode can
        // still be set while ErrorString stays empty.
        valueProperties.Logger = null;
      }




      //========================================================================
      //   CHECK NG PARAM VALUE
      //========================================================================
      try
      {
        // In bypass mode the delegate alone decides; no default or allowed-list handling runs
        // first, so a null ParamValue reaches the delegate as is.
        if (bypassBaseChecks)
        {
          //  OzValueCheckFunctions
          if (!valueCheckFunction.Invoke(valueProperties))
          {
            //Reset value will prevent setting this value to settings, so the system will use default value
            valueProperties.ParamValue = null;
          }
        }
        else
        {
          // BaseChecks applies the default, optional and allowed-list rules and calls the delegate
          // only where needed; false means the value was rejected with no usable default.
          if (!BaseChecks(valueProperties, valueCheckFunction))
          {
            //Reset value will prevent setting this value to settings, so the system will use default value
            valueProperties.ParamValue = null;
          }
        }
      }
      catch
      {
        // Any exception from the checks, including one thrown while a check builds its report, is
        // treated as a rejection here, and ErrorCode keeps whatever was set before the throw.
        valueProperties.ParamValue = null;
      }




      //========================================================================
      //   SAVE VALUES
      //========================================================================
      //----- SAVE PARAM VALUE IF NOT NULL -----
      if (valueProperties.ParamValue != null)
      {
        // Writes the string form back under the upper-case name even when it was read from another
        // key form or replaced by the default; the letter case of the value itself is kept, since
        // case-insensitive matching never rewrites it.
        settings.SetVal(paramName.ToUpper(CultureInfo.InvariantCulture),
          valueProperties.GetStringParamValue);
      }

      //----- SAVE PROPERTIES -----
      settings.SetVal(paramName.ToUpper(CultureInfo.InvariantCulture) + "_PROPERTIES",
        valueProperties);


      //----- STRING BUILDER -----
      if (errorBuilder != null && valueProperties.ErrorCode >= 0)
      {
        // The properties object is stored under NAME_PROPERTIES whatever the outcome; the builder
        // then receives "code: text", e.g. "2812: " followed by the report, and only for
        // parameters whose checks set a code.
        errorBuilder.Append(string.Format("{0}: {1}", 
          valueProperties.ErrorCode, valueProperties.ErrorString));
      }




      //========================================================================
      //   RETURN PROPERTIES
      //========================================================================
      return valueProperties;
    }




    //========================================================================
    //   CHECK FUNCTIONS
    //========================================================================

    //----- VALUE CHECK: null -----
    public static bool ValueCheckGeneral(OzNGValueProperties valueProperties)
    {
      // Under BaseChecks a null value never gets here because IfParamValueIsNull handles it first,
      // so this substitution only matters on the bypass path; the method never rejects.
      if (valueProperties.ParamValue == null)
      {
        valueProperties.ParamValue = valueProperties.DefaultValue;
      }
      return true;
    }




    //----- VALUE CHECK: IP -----
    public static bool ValueCheckIp(OzNGValueProperties valueProperties)
    {
      if (valueProperties.ParamValue == null)
      {
        valueProperties.ParamValue = valueProperties.DefaultValue;
      }

      IPAddress ipAddress;
      // TryParse accepts IPv4 and IPv6 text; an unparseable value is replaced by the default
      // instead of failing, and the method always returns true, so it never sets an error code.
      if (!IPAddress.TryParse(valueProperties.ParamValue.ToString(), out ipAddress))
      {
        valueProperties.ParamValue = valueProperties.DefaultValue;
      }
      return true;
    }




    //----- VALUE CHECK: null, empty -----
    public static bool ValueCheckNonEmpty(OzNGValueProperties valueProperties)
    {
      // Whitespace-only counts as empty: "   " trims to length 0 and fails.
      if (valueProperties.ParamValue == null ||
        valueProperties.GetStringParamValue.Trim().Length == 0)
      {
        return false;
      }
      return true;
    }




    //----- VALUE CHECK: null, hexa char -----
    public static bool ValueCheckHexChar(OzNGValueProperties valueProperties)
    {
      // Requires exactly two characters after trimming, e.g. "1F" or "a0" pass, while "1G" fails
      // in the loop and "ABC" fails here.
      if (valueProperties.ParamValue == null ||
        valueProperties.GetStringParamValue.Trim().Length != 2)
      {
        return false;
      }
      string paramValue = valueProperties.GetStringParamValue.Trim();

      // Each character must be a digit or a letter A–F in either case; the first other character
      // rejects the value.
      for (int i = 0; i < paramValue.Length; ++i)
        if ((paramValue[i] < '0' || paramValue[i] > '9') &&
          (paramValue[i] < 'A' || paramValue[i] > 'F') &&
          (paramValue[i] < 'a' || paramValue[i] > 'f'))
          return false;

      return true;
    }

    //----- VALUE CHECK: null, hexa string -----
    public static bool ValueCheckHexString(OzNGValueProperties valueProperties)
    {
      // "& 1" tests for an odd length, so only even-length values reach the character loop: "0A1B"
      // passes, "0A1" fails. A blank value has length zero, which is even, and passes with no
      // characters checked.
      if (valueProperties.ParamValue == null ||
        (valueProperties.GetStringParamValue.Trim().Length & 1) != 0)
      {
        return false;
      }
      string paramValue = valueProperties.GetStringParamValue.Trim();

      for (int i = 0; i < paramValue.Length; ++i)
        if ((paramValue[i] < '0' || paramValue[i] > '9') &&
          (paramValue[i] < 'A' || paramValue[i] > 'F') &&
          (paramValue[i] < 'a' || paramValue[i] > 'f'))
          return false;

      return true;
    }




    //----- VALUE CHECK: null, hostname/IP -----
    public static bool ValueCheckHost(OzNGValueProperties valueProperties)
    {
      if (valueProperties.ParamValue == null)
        return false;

      try
      {
        // GetHostEntry resolves a name through DNS or accepts an IP literal, so this check blocks
        // on the network and its result depends on the resolver at call time.
        Dns.GetHostEntry(valueProperties.GetStringParamValue);
      }
      catch (Exception e)
      {
        //--- HOST NOT FOUND ---
        if (e is System.Net.Sockets.SocketException)
        {
          // A SocketException gives 1810; ErrorString is assigned rather than appended, replacing
          // any earlier text, and the section name is always reported as "SMSC (location)".
          valueProperties.ErrorCode = 1810;
          if (valueProperties.Logger != null)
          {
            valueProperties.ErrorString = Environment.NewLine +
              OzNGErrorLog.Instance.Report(valueProperties.Logger,
              valueProperties.ErrorCode,
              "HOSTNAME", valueProperties.GetStringParamValue,
              "PARAM", valueProperties.ParamName,
              "SECTIONNAME", "SMSC (" + valueProperties.LocationString + ")");
          }
        }
        //--- HOST CAN'T BE NULL OR EMPTY ---
        else if (e is ArgumentException)
        {
          // An ArgumentException from GetHostEntry, e.g. for an empty name, gives 1811 with the
          // same report fields.
          valueProperties.ErrorCode = 1811;
          if (valueProperties.Logger != null)
          {
            valueProperties.ErrorString = Environment.NewLine +
              OzNGErrorLog.Instance.Report(valueProperties.Logger,
              valueProperties.ErrorCode,
              "HOSTNAME", valueProperties.GetStringParamValue,
              "PARAM", valueProperties.ParamName,
              "SECTIONNAME", "SMSC (" + valueProperties.LocationString + ")");
          }
        }
        //--- UNSPECIFIED ---
        else
        {
          // Any other exception gives 1999 and reports the exception text instead of the
          // parameter.
          valueProperties.ErrorCode = 1999;
          if (valueProperties.Logger != null)
          {
            valueProperties.ErrorString = Environment.NewLine +
              OzNGErrorLog.Instance.Report(valueProperties.Logger,
              valueProperties.ErrorCode,
              "FUNCTION", "ValueCheckHost",
              "MSG", e.ToString());
          }
        }
        // All three cases reject; under BaseChecks a default then takes over if there is one.
        return false;
      }
      return true;
    }




    //----- VALUE CHECK: NOT-NULL, CONTAINS '?' -----
    public static bool ValueCheckContainsQMark(OzNGValueProperties valueProperties)
    {
      // True only for a non-null value containing '?' anywhere, e.g. "a?b"; "ab" fails.
      return valueProperties.ParamValue != null &&
        !(valueProperties.GetStringParamValue.IndexOf("?") < 0);
    }


    
    //----- VALUE CHECK: NOT-NULL, STARTS WITH "http://" or "https://" -----
    public static bool ValueCheckUrl(OzNGValueProperties valueProperties)
    {
      return valueProperties.ParamValue != null &&
        Regex.Match(valueProperties.GetStringParamValue, "https?[:][/][/].*").Success;
    }




    //----- VALUE CHECK: null, longer than 1 character -----
    public static bool ValueCheckLengthOneOrNull(OzNGValueProperties valueProperties)
    {
      // Accepts null, empty, or a single character after trimming, e.g. " x " passes; "ab" or
      // anything longer fails.
      if (valueProperties.ParamValue == null ||
        valueProperties.GetStringParamValue.Trim().Length < 2)
        return true;
      return false;
    }




    //----- VALUE CHECK: DATE TIME -----
    public static bool ValueCheckDateTime(OzNGValueProperties valueProperties)
    {
      try
      {
        // The value must match "yyyy-MM-dd HH:mm:ss" exactly, with a four-digit year and a 24-hour
        // clock, and the null provider means current-culture settings apply. Only FormatException
        // becomes error 1812; other exceptions travel up to CheckValue's catch.
        DateTime.ParseExact(valueProperties.GetStringParamValue, "yyyy-MM-dd HH:mm:ss", null);
      }
      catch (FormatException)
      {
        valueProperties.ErrorCode = 1812;
        if (valueProperties.Logger != null)
        {
          valueProperties.ErrorString = Environment.NewLine +
            OzNGErrorLog.Instance.Report(valueProperties.Logger,
            1812,
            "VALUE", valueProperties.GetStringParamValue);
        }
        return false;
      }

      return true;
    }


    
    //----- VALUE CHECK: DATE TIME FORMAT (JUST TO BE SURE ABOUT CHAOS IN THE EXAMPLE) -----
    public static bool ValueCheckDateTimeFormatLazy(OzNGValueProperties valueProperties)
    {
      try
      {
        // Treats the value as a format string: it formats DateTime.MinValue with it and parses the
        // result back with the same format. Any exception, such as an invalid format or one that
        // cannot round-trip, rejects it without setting an error code.
        DateTime.ParseExact(DateTime.MinValue.ToString(valueProperties.GetStringParamValue),
          valueProperties.GetStringParamValue, null);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }




    //----- VALUE CHECK: DATE TIME FORMAT -----
    public static bool ValueCheckDateTimeFormat(OzNGValueProperties valueProperties)
    {
      try
      {
        DateTime now = DateTime.Now;
        // Round-trips the current time through the candidate format, then requires hour, minute,
        // month and day to survive. A format without hours and minutes, e.g. "yyyy-MM-dd", parses
        // back as midnight and fails except during the first minute of the day; a format with no
        // date part gets today's date from ParseExact and can pass.
        DateTime newDateTime = DateTime.ParseExact(
          now.ToString(valueProperties.GetStringParamValue),
          valueProperties.GetStringParamValue, null);

        if (now.Hour == newDateTime.Hour && now.Minute == newDateTime.Minute &&
          now.Month == newDateTime.Month && now.Day == newDateTime.Day)
          return true;
        // Throwing here routes a mismatch into the same catch as an unparsable format, so both set
        // 1813.
        throw new FormatException();
      }
      catch (FormatException)
      {
        valueProperties.ErrorCode = 1813;
        if (valueProperties.Logger != null)
        {
          valueProperties.ErrorString = Environment.NewLine +
            OzNGErrorLog.Instance.Report(valueProperties.Logger,
            1813,
            "VALUE", valueProperties.GetStringParamValue);
        }
        return false;
      }
    }




    //----- VALUE CHECK: INTEGER ERROR -----
    public static bool ValueCheckInt32Error(OzNGValueProperties valueProperties)
    {
      try
      {
        // Convert.ToInt32 accepts numeric types and integer text in the current culture; text such
        // as "1.5" or "abc" throws, which sets 1805 and appends a report to ErrorString.
        Convert.ToInt32(valueProperties.ParamValue);
      }
      catch
      {
        valueProperties.ErrorCode = 1805;
        if (valueProperties.Logger != null)
        {
          valueProperties.ErrorString += Environment.NewLine +
            OzNGErrorLog.Instance.Report(valueProperties.Logger,
            valueProperties.ErrorCode,
            "VALUE", valueProperties.ParamValue.ToString(),
            "PARAM", valueProperties.ParamName,
            "LOCATION", valueProperties.LocationString);
        }
        return false;
      }
      return true;
    }

    //----- VALUE CHECK: INTEGER WARNING -----
    public static bool ValueCheckInt32Warning(OzNGValueProperties valueProperties)
    {
      try
      {
        int num;
        // The TryParse result is returned directly, so text such as "abc" just yields false with
        // no error code; the catch runs only if reading ParamValue itself throws.
        return int.TryParse(valueProperties.ParamValue.ToString(), out num);
      }
      catch
      {
        valueProperties.ErrorCode = 2801;
        if (valueProperties.Logger != null)
        {
          valueProperties.ErrorString += Environment.NewLine +
            OzNGErrorLog.Instance.Report(valueProperties.Logger,
            valueProperties.ErrorCode,
            "VALUE", valueProperties.ParamValue.ToString(),
            "PARAM", valueProperties.ParamName,
            "LOCATION", valueProperties.LocationString);
        }
        return false;
      }
    }




    //----- VALUE CHECK: INTEGER GREATER -----
    public static bool ValueCheckBypassInt32Greater(OzNGValueProperties valueProperties)
    {
      // Compares against PossibleValues[0], which in these checks holds a bound rather than a list
      // of allowed values; e.g. with PossibleValues {5}, the value 7 passes and 5 fails.
      return OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTG");
    }

    //----- VALUE CHECK: INTEGER GREATER EQUAL -----
    public static bool ValueCheckBypassInt32GreaterEqual(OzNGValueProperties valueProperties)
    {
      // Inclusive form: with PossibleValues {5}, the values 5 and 6 pass and 4 fails.
      return OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTGE");
    }

    //----- VALUE CHECK: INTEGER LESSER -----
    public static bool ValueCheckBypassInt32Less(OzNGValueProperties valueProperties)
    {
      // Strict form: with PossibleValues {5}, the value 4 passes and 5 fails.
      return OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTL");
    }

    //----- VALUE CHECK: INTEGER LESSER EQUAL -----
    public static bool ValueCheckBypassInt32LessEqual(OzNGValueProperties valueProperties)
    {
      // Inclusive form: with PossibleValues {5}, the values 5 and 4 pass and 6 fails.
      return OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTLE");
    }

    //----- VALUE CHECK: INTEGER MIN-MAX -----
    public static bool ValueCheckBypassInt32MinMax(OzNGValueProperties valueProperties)
    {
      bool allIsOk = true;
      // PossibleValues must hold at least two entries, index 0 the minimum and index 1 the
      // maximum; each bound is wrapped in a one-item list because ValueCheckBypassInt32Must only
      // reads index 0.
      ArrayList tempValueMin = new ArrayList { valueProperties.PossibleValues[0] };
      ArrayList tempValueMax = new ArrayList { valueProperties.PossibleValues[1] };
      ArrayList originalPossibleValues = valueProperties.PossibleValues;
      valueProperties.PossibleValues = tempValueMin;
      // The non-short-circuit & makes both bounds run, so both can report. If the lower check
      // substitutes the default, the upper check sees that default: with min 1, max 10, default 5
      // and value 0, the first check sets 5 and the second accepts 5 <= 10.
      allIsOk = allIsOk & OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTGE");
      valueProperties.PossibleValues = tempValueMax;
      allIsOk = allIsOk & OzValidator_NGValue.ValueCheckBypassInt32Must(valueProperties, "MUSTLE");
      // Putting the original list back keeps both bounds visible in the properties saved under
      // NAME_PROPERTIES.
      valueProperties.PossibleValues = originalPossibleValues;
      return allIsOk;
    }
    


    //----- VALUE CHECK: INTEGER VALUE (CHECK FUNCTION FOR "Int32Greater" and "Int32Less") -----
    private static bool ValueCheckBypassInt32Must(OzNGValueProperties valueProperties, string must)
    {
      // Any unrecognized mode string falls back to strictly greater than.
      if (must != "MUSTG" && must != "MUSTL" &&
        must != "MUSTGE" && must != "MUSTLE")
        must = "MUSTG";

      //--- PARAM VALUE IS NULL ---
      if (valueProperties.ParamValue == null)
        return OzValidator_NGValue.IfParamValueIsNull(valueProperties);

      // isCorrect starts false and is set true only by a passing comparison or by a default in the
      // finally block, so every other route, including both catches, ends in the default or error
      // handling there.
      bool isCorrect = false;

      try
      {
        bool foundError = false;

        try
        {
          // Converting the parameter first keeps a bad parameter, reported here with 2801 and the
          // parameter named, apart from a bad bound, which throws inside the switch and is
          // reported by the outer catch.
          Convert.ToInt32(valueProperties.ParamValue);
        }
        catch
        {
          valueProperties.ErrorCode = 2801;
          if (valueProperties.Logger != null)
          {
            valueProperties.ErrorString += Environment.NewLine +
              OzNGErrorLog.Instance.Report(valueProperties.Logger,
              valueProperties.ErrorCode,
              "VALUE", valueProperties.ParamValue.ToString(),
              "PARAM", valueProperties.ParamName,
              "LOCATION", valueProperties.LocationString);
          }
          foundError = true;
        }


        if (!foundError)
        {
          // Each case converts both sides again; e.g. MUSTLE with value "10" and bound "10" sets
          // isCorrect.
          switch (must)
          {
            case "MUSTG":

              //----- PARAM VALUE GREATER THAN CHECK VALUE -----
              if (Convert.ToInt32(valueProperties.ParamValue) > Convert.ToInt32(valueProperties.PossibleValues[0]))
                isCorrect = true;
              break;

            case "MUSTL":

              //----- PARAM VALUE LESS THAN CHECK VALUE -----

              if (Convert.ToInt32(valueProperties.ParamValue) < Convert.ToInt32(valueProperties.PossibleValues[0]))
                isCorrect = true;
              break;

            case "MUSTGE":

              //----- PARAM VALUE GREATER THAN OR EQUAL TO CHECK VALUE -----
              if (Convert.ToInt32(valueProperties.ParamValue) >= Convert.ToInt32(valueProperties.PossibleValues[0]))
                isCorrect = true;
              break;

            case "MUSTLE":

              //----- PARAM VALUE LESS THAN OR EQUAL TO CHECK VALUE -----

              if (Convert.ToInt32(valueProperties.ParamValue) <= Convert.ToInt32(valueProperties.PossibleValues[0]))
                isCorrect = true;
              break;
          }
        }

      }
      catch
      {
        // Reached when PossibleValues[0] cannot be converted or is missing; the report points at
        // the bound, naming "SourceCode" as location, rather than at the configured value.
        valueProperties.ErrorCode = 2801;
        if (valueProperties.Logger != null)
        {
          valueProperties.ErrorString += Environment.NewLine +
            OzNGErrorLog.Instance.Report(valueProperties.Logger,
            valueProperties.ErrorCode,
            "VALUE", valueProperties.PossibleValues[0].ToString(),
            "PARAM", "possible values of " + valueProperties.ParamName,
            "LOCATION", "SourceCode");
        }
      }
      finally
      {
        // Runs on every path, after either catch; any ErrorCode set here replaces 2801 while
        // ErrorString keeps both reports.
        if (!isCorrect)
        {
          //--- RETURN DEFAULT VALUE IF NOT CORRECT PARAM ---
          if (valueProperties.DefaultValue != null)
          {
            // With a default, the code depends on the mode: 2802 for MUSTG, 2804 for MUSTGE, 2806
            // for MUSTL and 2808 for MUSTLE.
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
            }

            if (valueProperties.Logger != null)
            {
              valueProperties.ErrorString += Environment.NewLine +
                OzNGErrorLog.Instance.Report(valueProperties.Logger,
                valueProperties.ErrorCode,
                "VALUE", valueProperties.ParamValue.ToString(),
                "PARAM", valueProperties.ParamName,
                "LOCATION", valueProperties.LocationString,
                "CHECKVALUE", valueProperties.PossibleValues[0].ToString(),
                "DEFVALUE", valueProperties.DefaultValue.ToString());
            }

            // The default is used as given, without being compared with the bound, and counts as a
            // pass.
            valueProperties.ParamValue = valueProperties.DefaultValue;
            isCorrect = true;
          }
          else // NO DEFAULT VALUE
          {
            //--- NOT OPTIONAL (ERROR) ---
            if (!valueProperties.IsOptional)
            {
              // Without a default, a mandatory parameter gets 1806 to 1809 and an optional one
              // 2803, 2805, 2807 or 2809, by mode; both end in false.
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
              }

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  valueProperties.ErrorCode,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "LOCATION", valueProperties.LocationString,
                  "CHECKVALUE", valueProperties.PossibleValues[0].ToString());
              }
            }
            //--- OPTIONAL (WARNING) ---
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
              }

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  valueProperties.ErrorCode,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "LOCATION", valueProperties.LocationString,
                  "CHECKVALUE", valueProperties.PossibleValues[0].ToString());
              }
            }

            // False leads CheckValue to clear ParamValue, so nothing is saved for the parameter.
            isCorrect = false;
          }
        }

      }

      return isCorrect;
    }




    //========================================================================
    //   PRIVATE METHODS
    //========================================================================

    //--- PARAM VALUE IS NULL ---
    private static bool IfParamValueIsNull(OzNGValueProperties valueProperties)
    {
      // A non-null default always replaces the missing value; without one, a mandatory parameter
      // fails, and an optional one passes with ParamValue still null, which CheckValue then skips
      // saving.
      if (!valueProperties.IsOptional) //Param is mandatory
      {
        //--- RETURN DEFAULT VALUE IF NOT CORRECT PARAM ---
        if (valueProperties.DefaultValue != null)
        {
          valueProperties.ParamValue = valueProperties.DefaultValue;
        }
        else
        {
          return false;
        }
      }
      else //Param is optional
      {
        if (valueProperties.DefaultValue != null)
        {
          valueProperties.ParamValue = valueProperties.DefaultValue;
        }
      }
      return true;
    }




    //--- CHECK FOR BASE SETTINGS ---
    private static bool BaseChecks(
      OzNGValueProperties valueProperties, OzNGValueCheckType valueCheckFunction)
    {
      //--- PARAM VALUE IS NULL ---
      if (valueProperties.ParamValue == null)
      {
        // Missing values never reach the delegate here; only the optional and default rules
        // decide.
        return IfParamValueIsNull(valueProperties);
      }


      //--- CASE INSENSITIVE ---
      ArrayList paramValues;
      object paramValue;
      // Both sides are upper-cased with the invariant culture for comparison only, and ParamValue
      // keeps its case; e.g. list {"on","off"} and value "On" compares "ON" with {"ON","OFF"}.
      // With a null or empty list the other branch runs.
      if (valueProperties.IsCaseSensitive == false &&
        valueProperties.PossibleValues != null && valueProperties.PossibleValues.Count > 0)
      {
        paramValue = valueProperties.ParamValue.ToString().ToUpper(CultureInfo.InvariantCulture);


        paramValues = new ArrayList();
        for (int valueIndex = 0; valueIndex < valueProperties.PossibleValues.Count; valueIndex++)
        {
          paramValues.Add(valueProperties.PossibleValues[valueIndex].ToString().ToUpper(CultureInfo.InvariantCulture));
        }
      }
      else //CASE SENSITIVE
      {
        // Case-sensitive comparison uses ArrayList.Contains, which calls Equals, so a string value
        // matches only string entries with the same text and never numeric entries.
        paramValue = valueProperties.ParamValue;
        paramValues = valueProperties.PossibleValues;
      }


      // With a non-empty list, listed values pass directly and unlisted ones are either rejected
      // or, when canAddNewValue is set, handed to the delegate.
      if (paramValues != null && paramValues.Count > 0)
      {
        //--- CAN'T ADD BUT NOT CORRECT VALUE ---
        if (!paramValues.Contains(paramValue) && !valueProperties.CanAddNewValue)
        {
          // The value is unlisted and new values are not allowed. With a default, the value is
          // replaced (2811 mandatory, 2812 optional) and the method falls through to return true;
          // without one it fails with 1802 or 2813.
          if (!valueProperties.IsOptional) //NOT OPTIONAL
          {
            if (valueProperties.DefaultValue != null) //HAS DEFAULT VALUE
            {
              valueProperties.ErrorCode = 2811;

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  2811,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "DEFVALUE", valueProperties.DefaultValue.ToString(),
                  "LIST", valueProperties.ListPossibleValues(),
                  "LOCATION", valueProperties.LocationString);
              }

              valueProperties.ParamValue = valueProperties.DefaultValue;

            }
            else // NO DEFAULT VALUE
            {
              valueProperties.ErrorCode = 1802;

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  1802,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "LIST", valueProperties.ListPossibleValues(),
                  "LOCATION", valueProperties.LocationString);
              }

              return false;
            }
          }
          else // OPTIONAL
          {
            if (valueProperties.DefaultValue != null) // HAS DEFAULT VALUE
            {
              valueProperties.ErrorCode = 2812;

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  2812,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "DEFVALUE", valueProperties.DefaultValue.ToString(),
                  "LIST", valueProperties.ListPossibleValues(),
                  "LOCATION", valueProperties.LocationString);
              }

              valueProperties.ParamValue = valueProperties.DefaultValue;

            }
            else // NO DEFAULT VALUE
            {
              valueProperties.ErrorCode = 2813;

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  2813,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "LIST", valueProperties.ListPossibleValues(),
                  "LOCATION", valueProperties.LocationString);
              }

              return false;
            }
          }
        }
        else //--- CHECK IF CORRECT POSSIBLE VALUE ---
        {
          //Possible value found, return true
          if (paramValues.Contains(paramValue))
          {
            // Reached when the value is listed or canAddNewValue is true; a listed value passes at
            // once without calling the delegate.
            return true;
          }

          // OzValueCheckFunctions
          if (!valueCheckFunction.Invoke(valueProperties))
          {
            // An unlisted value under canAddNewValue must pass the delegate; on failure a default
            // replaces it with code 2814 and the method ends with true.
            if (valueProperties.DefaultValue != null)
            {
              valueProperties.ErrorCode = 2814;

              if (valueProperties.Logger != null)
              {
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  2814,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "DEFVALUE", valueProperties.DefaultValue.ToString(),
                  "LOCATION", valueProperties.LocationString);
              }

              valueProperties.ParamValue = valueProperties.DefaultValue;
            }
            else
            {
              // Without a default the value is rejected, with code 2955 when optional or 1803 when
              // mandatory.
              if (valueProperties.IsOptional)
              {
                valueProperties.ErrorCode = 2955;

                if (valueProperties.Logger != null)
                {
                  valueProperties.ErrorString += Environment.NewLine +
                    OzNGErrorLog.Instance.Report(valueProperties.Logger,
                    2955,
                    "VALUE", valueProperties.ParamValue.ToString(),
                    "PARAM", valueProperties.ParamName,
                    "LOCATION", valueProperties.LocationString);
                }
              }
              else
              {
                valueProperties.ErrorCode = 1803;

                if (valueProperties.Logger != null)
                {
                  valueProperties.ErrorString += Environment.NewLine +
                    OzNGErrorLog.Instance.Report(valueProperties.Logger,
                    1803,
                    "VALUE", valueProperties.ParamValue.ToString(),
                    "PARAM", valueProperties.ParamName,
                    "LOCATION", valueProperties.LocationString);
                }
              }

              return false;
            }
          }
          else
          {
            // An accepted new value is appended to PossibleValues, so the list kept in the saved
            // properties includes it; with ValueCheckGeneral any unlisted value is accepted and
            // appended.
            valueProperties.PossibleValues.Add(valueProperties.ParamValue);
          }
        }
      }
      else
      {
        // OzValueCheckFunctions
        if (!valueCheckFunction.Invoke(valueProperties))
        {
          // No list: the delegate alone decides. On failure a default replaces the value with 2816
          // and the method ends with true; without one, 2817 is set if optional or 1804 if
          // mandatory, and both return false.
          if (valueProperties.DefaultValue != null)
          {
            valueProperties.ErrorCode = 2816;

            if (valueProperties.Logger != null)
            {
              valueProperties.ErrorString += Environment.NewLine +
                OzNGErrorLog.Instance.Report(valueProperties.Logger,
                2816,
                "VALUE", valueProperties.ParamValue.ToString(),
                "PARAM", valueProperties.ParamName,
                "DEFVALUE", valueProperties.DefaultValue.ToString(),
                "LOCATION", valueProperties.LocationString);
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
                valueProperties.ErrorString += Environment.NewLine +
                  OzNGErrorLog.Instance.Report(valueProperties.Logger,
                  2817,
                  "VALUE", valueProperties.ParamValue.ToString(),
                  "PARAM", valueProperties.ParamName,
                  "LOCATION", valueProperties.LocationString);
              }

              return false;
            }

            valueProperties.ErrorCode = 1804;

            if (valueProperties.Logger != null)
            {
              valueProperties.ErrorString += Environment.NewLine +
                OzNGErrorLog.Instance.Report(valueProperties.Logger,
                1804,
                "VALUE", valueProperties.ParamValue.ToString(),
                "PARAM", valueProperties.ParamName,
                "LOCATION", valueProperties.LocationString);
            }

            return false;
          }
        }
        else
        { //Valid value, return true
          return true;
        }
      }


      // Reached after a default replaced a rejected value, which counts as success, so CheckValue
      // saves the default.
      return true;
    }

  }
}

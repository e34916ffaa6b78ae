using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace CyneTra
{

/// <summary>
/// An instance in which a parameter value and its associated information can be stored.
/// </summary>
public class OzValueProperties
{
    /// <summary>
    /// A description of the error that occurred during processing the parameter.
    /// </summary>
    public string ErrorString { get; set; }

    /// <summary>
    /// If the value of the parameter is not valid, this property will contain an error code describing the error related to the processing of the parameter value.
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// The location, where the instance should store itself.
    /// This value will not be used when loading the instance from a local file, or from a web server.
    /// If the attribute is not set in the instance, this property can be used to
    /// set its value.
    /// </summary>
    public string LocationString { get; set; }

    /// <summary>
    /// If BypassBaseChecks is true, then AddNewValue will check only the ValueCheck method - ignoring the other checks.
    /// If false (default), then AddNewValue will perform basic checks aside from the customized ValueCheck method. These basic checks include testing whether an optional parameter is null, whether ParamValue is a float, and IntValue is an integer, that these values fall within bounds (min, max and subrange).
    /// </summary>
    public bool BypassBaseChecks { get; set; }

    /// <summary>
    /// The Log source, to which error messages will be written.
    /// </summary>
    public OzLogger Logger { get; set; }

    /// <summary>
    /// Instead of creating a new Log source descendent, and reimplementing the ValueCheck method, you can simply create a new Log source, and pass the function pointer to this property.
    /// The supplied function (or the overridden ValueCheck function) will be called during the AddNewValue method. The method is meant to check the value of the parameter in the way, you need it, and if the value is not valid, it can set the ErrorMessage and the ErrorCode properties, and returns false. If the value was correct, it returns true.
    /// </summary>
    public OzValueCheckType ValueCheckFunciton { get; set; }

    /// <summary>
    /// A list of all possible values of the parameter. If there are possible values (items) in this list, then they will be checked in the AddNewValue method using the ValueMatch method.
    /// </summary>
    public ArrayList PossibleValues;

    /// <summary>
    /// Stores the value of the parameter.
    /// </summary>
    public object ParamValue { get; set; }

    /// <summary>
    /// If true (default), the ValueMatch test in the AddNewValue method will differentiate between lower and uppercase letters.
    /// </summary>
    public bool IsCaseSensitive { get; set; }

    /// <summary>
    /// If true, the parameter is not mandatory for the operation of its parent component. If the mandatory parameter is not set, the component registration will result in an error.
    /// </summary>
    public bool IsOptional { get; set; }

    /// <summary>
    ///  If the ValueCheck function fails, the AddNewValue function will return false (like any other check). To avoid such situations if CanAddNewValue is false, True (default), then AddNewValue will accept a value that was not accepted by the ValueCheck method. This can be useful if the check is optional, but not refused values should be logged in the application.  In this case it is necessary to implement the ValueCheck function.
    /// </summary>
    public bool CanAddNewValue { get; set; }

    /// <summary>
    /// The default value of the parameter.
    /// </summary>
    public object DefaultValue { get; set; }

    /// <summary>
    /// Gives back a description of all possible values the parameter could have
    /// </summary>
    /// <returns>A string, which could contain every possible value of the parameter.</returns>
    public string ListPossibleValues() //    list of possible values in a parameter
    {
        // Items are joined with ", " and the trailing separator is trimmed, so an empty list gives
        // an empty string.
        StringBuilder pv = new StringBuilder();

        foreach (var item in PossibleValues)
        {
            pv.Append(item + ", ");
        }

        // TrimEnd removes any trailing commas or spaces, so a last item that itself ends in a
        // space or comma loses those characters too.
        return pv.ToString().TrimEnd(", ".ToCharArray());
    }

    /// <summary>
    /// The name of the value
    /// </summary>
    public string ParamName { get; set; }

    /// <summary>
    /// Constructor, initializing PossibleValues member and its default values.
    /// </summary>
    public OzValueProperties()
    {
        PossibleValues = new ArrayList();

        // -1 marks "no error"; ToConfigString writes the parameter only while ErrorCode stays at
        // -1.
        ErrorCode = -1;
        ErrorString = "";
    }

    /// <summary>
    /// Returns the value of the parameter as an object
    /// </summary>
    public object GetObjectParamValue => ParamValue;

    /// <summary>
    /// Returns the value of the parameter as a string
    /// </summary>
    public string GetStringParamValue
    {
        get
        {
            if (ParamValue == null) { return ""; }
            // String arrays are joined by the shared helper instead of printing the array type
            // name.
            if (ParamValue is string[]) { return CyneTraStrings.StringArrToString((string[]) ParamValue); }

            return ParamValue.ToString();
        }
    }

    /// <summary>
    /// Returns the value of the parameter as a bool
    /// </summary>
    public bool GetBoolParamValue
    {
        get
        {
            if (ParamValue == null) { return false; }
            // Only "ON" or "TRUE" in any case give true; every other value, including "1" or
            // "yes", gives false.
            if (ParamValue.ToString().ToUpper(CultureInfo.InvariantCulture) == "ON" || ParamValue.ToString().ToUpper(CultureInfo.InvariantCulture) == "TRUE") { return true; }
            return false;
        }
    }

    /// <summary>
    /// Returns the value of the parameter as a DateTime value
    /// </summary>
    public DateTime GetDateTimeParamValue
    {
        get
        {
            // A missing or unparsable value falls back to the current local time rather than
            // failing.
            if (ParamValue == null) { return DateTime.Now; }

            // The format is fixed, for example "2024-01-31 13:05:00"; a value without seconds is
            // rejected and falls back to now.
            try { return DateTime.ParseExact(ParamValue.ToString(), "yyyy-MM-dd HH:mm:ss", null); }
            catch
            {
                return DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Returns the value of the parameter as an integer
    /// </summary>
    public int GetInt32ParamValue
    {
        get
        {
            if (ParamValue == null) { return 0; }

            try
            {
                // An empty string gives 0, and any conversion failure such as "abc" or an out of
                // range number also gives 0.
                if (ParamValue.GetType() == typeof(string) && ParamValue.ToString() == "") { return 0; }
                return Convert.ToInt32(ParamValue);
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Returns the value of the parameter as a valid base url string
    /// </summary>
    public string GetBaseUrlParamValue
    {
        get
        {
            if (ParamValue == null) return "";

            string Url = ParamValue.ToString();

            if (ParamValue.ToString().ToLower().IndexOf("http://") == -1 && ParamValue.ToString().ToLower().IndexOf("https://") == -1)
            {
                Url = ParamValue.ToString().Insert(0, "http://");
            }

            // The pattern splits a URI into scheme, authority, path, query and fragment; the query
            // and fragment are then dropped.
            Regex oRegX = new Regex(@"^(?<s1>(?<s0>[^:/\?#]+):)?(?<a1>//(?<a0>[^/\?#]*))?(?<p0>[^\?#]*)(?<q1>\?(?<q0>[^#]*))?(?<f1>#(?<f0>.*))?", RegexOptions.ExplicitCapture);

            Match uriMatch = oRegX.Match(Url.ToLower());

            return uriMatch.Groups["s1"].Value + uriMatch.Groups["a1"].Value + uriMatch.Groups["p0"].Value.TrimEnd(@"/".ToCharArray()) + "/";
        }
    }

    /// <summary>
    /// Returns the value of the parameter as a valid directory string
    /// </summary>
    public string GetDirectoryStringParamValue
    {
        get
        {
            if (ParamValue == null) return "";
            // Both separator kinds are trimmed so callers can append a separator themselves.
            return ParamValue.ToString().TrimEnd(@"\/".ToCharArray());
        }
    }

    /// <summary>
    /// Convert the first two characters of the parameter's value to a hexadecimal character.
    /// </summary>
    public char GetHexCharParamValue
    {
        get
        {
            if (ParamValue == null) return '\0';
            // Only the first two characters are read; "41xyz" gives 'A', while a shorter or non
            // hex value throws.
            return (char) byte.Parse(ParamValue.ToString().Substring(0, 2), NumberStyles.HexNumber);
        }
    }

    /// <summary>
    /// Returns the value of the parameter using each pair of hexadecimal evaluated as a regular character
    /// </summary>
    public string GetHexStringParamValue
    {
        get
        {
            if (ParamValue == null) return "";

            // An odd length cannot be split into hex pairs, so the whole value is rejected as
            // empty.
            if ((ParamValue.ToString().Length & 1) != 0) return "";
            var sb = new System.Text.StringBuilder(ParamValue.ToString().Length / 2);

            for (int i = 0; i < ParamValue.ToString().Length; i += 2)
            {
                // Each pair becomes one character in the 0 to 255 range; "4142" gives "AB". A non
                // hex pair throws.
                sb.Append((char)byte.Parse(ParamValue.ToString().Substring(i, 2), NumberStyles.HexNumber));
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// A formatted description of the parameter values and error code
    /// </summary>
    /// <returns>OzValueProperties as a string</returns>
    public override string ToString()
    {
        return "ParamName: " + ParamName + ", ParamValue: " + GetStringParamValue + ", ErrorCode: " + ErrorCode;
    }

    /// <summary>
    /// Convert the the parameter to a string usable in a configuration file
    /// </summary>
    public string ToConfigString()
    {
        // Unset or failed parameters produce nothing, so they are left out of the configuration
        // file.
        if (ParamValue == null || ErrorCode != -1)
        {
            return "";
        }
        
        string value = GetStringParamValue;
        // Line breaks are escaped so that the name and value stay on a single configuration line.
        value = value.Replace("\r", "_OZ_CR_");
        value = value.Replace("\n", "_OZ_LF_");
        return this.ParamName + " " + value;
    }
}
}

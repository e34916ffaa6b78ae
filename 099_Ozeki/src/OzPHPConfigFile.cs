/*
 * Reads simple PHP-style assignments such as $dbname = 'ozeki'; from a config file and returns the
 * value for one variable name. The path overload loads the lines through ZenbeNex and wraps
 * failures in an error message. The array overload scans the lines in order and stops at the first
 * match.
 */
using Ozeki;

namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    internal class OzPHPConfigFile
    {
        public static bool ReadConfigFile(string configFile, out string[] fileLines, out string errorMessage)
        {
            if (ZenbeNex.ReadFileLines(configFile, out fileLines, out errorMessage) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// errorMessage is null on success, and an unreadable file and a missing variable get
        /// different messages.
        /// </summary>
        public static bool GetValueFromConfigFile(string configFile, string varname, out string value, out string errorMessage)
        {
            value = null;
            string[] fileLines;
            string headerMessage;
            if (ReadConfigFile(configFile, out fileLines, out headerMessage) == false)
            {
                errorMessage = "Could not load config file. " + headerMessage;
                return false;
            }
            if (GetValueFromConfigFile(fileLines, varname, out value) == false)
            {
                errorMessage = $"Value '{varname}' not found.";
                return false;
            }
            errorMessage = null;
            return true;
        }

        public static bool GetValueFromConfigFile(string[] configFileLines, string varname, out string value)
        {
            foreach (string line in configFileLines)
            {
                if (getValueFromLine(line, varname, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Example: $dbname = 'ozeki'; is trimmed, loses its $, passes the prefix test and splits
        /// at the first = into "dbname " and " 'ozeki';". The exact name check rejects longer names
        /// such as dbname2. The regex strips leading spaces and a quote, plus a trailing quote,
        /// spaces and semicolon, giving ozeki; quotes inside the value are kept.
        /// </summary>
        private static bool getValueFromLine(string line, string varname, out string value)
        {
            value = null;
            line = line.Trim();

            if (line.StartsWith("$"))
            {
                line = line.Substring(1);
            }

            //accept only good starting
            if (line.StartsWith(varname) == false)
            {
                return false;
            }
            if (line.Contains("=") == false)
            {
                return false;
            }

            // extract value
            string[] parts = line.Split(new[] { '=' }, 2);
            if (parts[0].Trim() != varname)
            {
                return false;
            }
            string rawValue = parts[1];

            //remove opening and closing quotes and closing semicolon
            string pattern = @"^\s*['""]?|['""]?\s*;?$";
            value = Regex.Replace(rawValue, pattern, "");

            return true;
        }

        /// <summary>
        /// Drops blank lines and whole-line comments starting with // or #; the kept lines are
        /// returned untrimmed, and trailing comments stay in place.
        /// </summary>
        public static string[] RemoveCommentsAndEmptyLines(string[] input)
        {
            var result = new List<string>();
            foreach (string entry in input)
            {
                string line = entry.Trim();
                if (string.IsNullOrEmpty(line) == false)
                {
                    if (line.StartsWith("//") == false && line.StartsWith("#") == false)
                    {
                        result.Add(entry);
                    }
                }
            }
            return result.ToArray();
        }
    }
}

/*
 * Checks that a blocked-address input lists only IP addresses or ranges, one per line. The input
 * is turned into a list of lines, with all whitespace removed and empty lines dropped, and each
 * line is then parsed as either "start-end" or a single address. An empty result counts as valid,
 * a null input does not.
 */
using System;
using Ozeki;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Ozeki.PBX
{
    public class OzValidator_IpListOrIpRanges : OzValidator
    {
        public override string LongDescription { get { return "The input given contains invalid addresses."; } }

        public override string ShortDescription { get { return "Invalid IP or IP ranges."; } }

        /// <summary>
        /// errorMessage is always left empty; failure is reported only by the return value.
        /// </summary>
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            if (param == null)
                return false;

            List<string> iPList = splitToList(param);
            if (iPList.Count == 0)
                return true;

            return validate(iPList);
        }

        private bool validate(List<string> IPList)
        {
            foreach (string item in IPList)
            {
                IPAddress address;

                Match match = Regex.Match(item, @"^(.*)-(.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                if (match.Success)
                {
                    string startIp = match.Groups[1].ToString();
                    string stopIp = match.Groups[2].ToString();

                    // Both ends only need to parse as addresses; their order is not checked, and
                    // IPv6 addresses are accepted too.
                    if (!IPAddress.TryParse(startIp, out address))
                        return false;

                    if (!IPAddress.TryParse(stopIp, out address))
                        return false;
                }
                else
                {
                    if (!IPAddress.TryParse(item, out address))
                        return false;
                }
            }

            return true;
        }

        private List<string> splitToList(object param)
        {
            List<string> IPList = new List<string>();

            // A list is used as given, so its items are not split on newlines.
            if (param is List<string>)
                IPList = (List<string>)param;
            else
                IPList = param.ToString().Split('\n').ToList();

            IPList = IPList.Select(line => Regex.Replace(line, @"\s", "")).Where(line => line.Length > 0).ToList();

            return IPList;
        }
    }
}

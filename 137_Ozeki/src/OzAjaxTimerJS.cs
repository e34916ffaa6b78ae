/*
 * Emits a JavaScript block that keeps page components refreshed by polling the server over AJAX.
 * IndexAsHTML first works out which components to poll from the request parameters and gives each
 * one a 3000 ms interval. It then builds one shared query-string tail from the other parameters.
 * Finally it writes one self-rescheduling timer function per component, and each function requests
 * /ajax/ajax for its component. When no component qualifies it returns an empty string and no
 * script is emitted.
 */
using Ozeki.Libs.NVelocity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ozeki
{
    /// ************************************************* OzAjaxTimerJS
    public class OzAjaxTimerJS : OzGPC
    {
        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            Dictionary<string,string> dictGPC=new Dictionary<string,string>();
            Dictionary<string, string> dict = requestParams.RequestParamList;
            // An ngp value containing neither marker leaves MENU and MAIN as the request supplied
            // them, and the Home/PageDownload check runs only when ngp is absent.
            if (dict.ContainsKey("ngp"))
            {
                if (dict["ngp"].Contains("driverprops"))
                {
                    dict["MENU"] = "DRIVERMENU";
                    dict["MAIN"] = "DRIVERMAIN";
                }
                else if (dict["ngp"].Contains("USERprops"))
                {
                    dict["MENU"] = "USERMENU";
                    dict["MAIN"] = "USERMAIN";
                }
            }
            else
            {
                if (dict.ContainsKey("a") && dict.ContainsKey("mode") &&
                    dict["a"] == "Home" && dict["mode"] == "PageDownload")
                {
                    dictGPC.Add("DRIVERS", "3000");
                }
            }
            // Only names passing isScriptIdentifier are used, because each name is spliced
            // directly into JavaScript function names and the request URL. Dictionary.Add throws
            // if two sources name the same component, for example MAIN and MENU both set to X.
            if(dict.ContainsKey("MAIN") && isScriptIdentifier(dict["MAIN"]))
            {
                dictGPC.Add(dict["MAIN"].ToString(),"3000");
            }
            if (dict.ContainsKey("MENU") && isScriptIdentifier(dict["MENU"]))
            {
                dictGPC.Add(dict["MENU"].ToString(), "3000");
            }
            if (dict.ContainsKey("CONTENT") && isScriptIdentifier(dict["CONTENT"]))
            {
                dictGPC.Add(dict["CONTENT"].ToString(), "3000");
            }
            if(dictGPC.Count==0)
                return "";
            StringBuilder builderStr = new StringBuilder();
            // Driver and user keep their own names. Every other key except nocache and
            // OZFORM_-prefixed ones gets an ajaxother prefix, and null values become empty. For
            // example a=Home, driver=D1, nocache=5 yields &ajaxothera=Home&driver=D1.
            foreach (string item in dict.Keys)
            {
                if (item.ToString() == "driver" || item.ToString() == "user")
                {
                    builderStr.Append("&" + Uri.EscapeDataString(item.ToString()) + "=" + Uri.EscapeDataString(dict[item] ?? ""));
                }
                else if (item.ToString().ToLower() != "nocache" && !item.ToString().ToUpper(CultureInfo.InvariantCulture).StartsWith("OZFORM_"))
                {
                    builderStr.Append("&ajaxother" + Uri.EscapeDataString(item.ToString()) + "=" + Uri.EscapeDataString(dict[item] ?? ""));
                }
            }
            StringBuilder sbViews = new StringBuilder();
            StringBuilder sbFuncCalls = new StringBuilder();
            
            foreach (string item in dictGPC.Keys)
            {
                sbViews.AppendLine("                var ajaxview" + item.ToString() + ";");

                sbViews.AppendLine("                function ajaxTimerFunc"+item.ToString()+"()");
                sbViews.AppendLine("                {");
                // The next run is scheduled before the request is tried, so an exception inside
                // the try block does not end the polling loop.
                sbViews.AppendLine("                setTimeout(\"ajaxTimerFunc" + item.ToString() + "()\"," + dictGPC[item] + ");");
                sbViews.AppendLine("                try");
                sbViews.AppendLine("                 {");
                // The Math.random() value in nocache makes every poll URL different.
                sbViews.AppendLine("                 xmlreqGET('/ajax/ajax?component=" + item.ToString() + "&ajaxview='+ajaxview" + item.ToString() + "+'&ajaxmode=timerupdate" + builderStr.ToString() + "'+'&nocache='+Math.random(),'timerupdate" + item.ToString() + "');");
                sbViews.AppendLine("                 }");
                sbViews.AppendLine("                catch (e) {}");
                sbViews.AppendLine("                }");

                sbFuncCalls.AppendLine("                 ajaxTimerFunc" + item.ToString() + "();");
            }
            

            // On page load the master ajaxTimerFunc fires once after 4000 ms and starts every
            // per-component timer; from then on each component re-arms itself.
            return @"<script language=""javascript"" type=""text/javascript"">
                window.onload = function()
                {
                setTimeout(""ajaxTimerFunc()"",4000);
                }
" + sbViews.ToString() + @"                function ajaxTimerFunc()
                {
                 try
                 {
" + sbFuncCalls.ToString() + @"                 }
                 catch (e) {}
                }" + Environment.NewLine + @"	 </script>"; //needed to have a proper setTimeout working together with JSLib.EasyXmlhttp
        }    

        /// <summary>
        /// Accepts a non-empty string made only of letters, digits, '_' and '$', so DRIVERMAIN
        /// passes and USER-MAIN fails at the hyphen; null and empty return false.
        /// </summary>
        private static bool isScriptIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '$')
                    return false;
            }
            return true;
        }
    }
}

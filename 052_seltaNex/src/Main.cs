/*
 * Builds the SMS reporting page and its CSV or XML exports from the inbox and outbox tables of the
 * SQL message log. OnMenuItemClick sends the "Reporting" menu item to ReportGui. ReportGui either
 * hands a non-HTML request to Export or renders an HTML search form followed by a summary table
 * and a results table. Every query takes its WHERE clause from GetInboxWhere or GetOutboxWhere,
 * which build it from the same request parameters. The database connection comes from the server
 * parameter "reportDBConn" and is connected on demand in both ReportGui and Export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace seltaNex
{


    /// <summary>
    /// Reporting plugin that generates SMS reports from the SQL message log.
    /// </summary>
    public class Main : ozReportingAPI.OzReportingEventsImpl
    {
        /// <summary>
        /// Set in OnInit from the server's config directory and used to build configFileName there.
        /// </summary>
        private string configDir;
        private string configFileName;
        /// <summary>
        /// Created once with the plugin instance and loaded from configFileName in OnInit.
        /// </summary>
        private readonly Form1 configForm = new Form1();

        /// <summary>
        /// this event executes if the plugin is loaded in the SMS Gateway core.
        /// </summary>
        public override void OnInit()
        {
            configDir = Server.GetConfigDir();
            // The file name is appended directly, so configDir must already end with a path
            // separator for the file to land inside it.
            configFileName = configDir + "reportingconfig.txt";
            // Loads the form before the menu item is registered, so its settings are in place
            // before any Reporting click can arrive.
            Server.LoadForm(configForm, configFileName);

            RegisterMenuItems();
        }

        /// <summary>
        /// With this event you can define a name that identifies your plugin instance. The name should be unique and ir is recommended to not to use space characters.
        /// </summary>
        public override string GetInstanceName()
        {
            // Returns a fixed name, so every instance of this plugin reports the same name.
            return "SQLReporting";
        }

        /// <summary>
        /// Passes this plugin instance along with the text to Server.Tr and returns the result;
        /// every user-facing label on the page goes through here.
        /// </summary>
        private string Tr(string texttotranslate)
        {
            return Server.Tr(this, texttotranslate);
        }

        private void RegisterMenuItems()
        {
            // The name registered here must match the "Reporting" check in OnMenuItemClick, or
            // clicks on the item fall through to the empty result.
            Server.RegisterMenuItem(this, "Reporting", false);
        }

        public override object OnMenuItemClick(Hashtable actionParams, string menuItemName)
        {
            if (menuItemName == "Reporting")
            {
                // The cast throws InvalidCastException if the host passes a Hashtable that is not
                // a CyneTra.ozHashtable.
                return ReportGui((CyneTra.ozHashtable)actionParams);
            }
            return "";
        }

        /// <summary>
        /// Returns either the page HTML, an export string, or a configuration message when no
        /// database is reachable. A null parameter table yields an empty string.
        /// </summary>
        private string ReportGui(CyneTra.ozHashtable actionParams)
        {
            if (actionParams == null)
            {
                return "";
            }
            // Any GUI user other than "admin" is pinned to their own user name before any query
            // runs, so the WHERE builders filter on that user whatever repUser the request
            // carried.
            if ((string)actionParams["GUIUSERNAME"] != "admin")
            {
                actionParams["repUser"] = (string)actionParams["GUIUSERNAME"];
            }
            ozDatabase.ozSQL db = null;
            // The parameter is cast without a type check, so a value of another type throws here
            // instead of reaching the error message.
            object par = Server.GetParameter("reportDBConn");
            if (par != null)
            {
                db = ((ozDatabase.ozSQL)par);
            }
            // Connects only when not yet connected; the check below then covers both a missing
            // parameter and a failed connect.
            if (db != null && !db.connected)
            {
                db.connect();
            }
            if (db == null || !db.connected)
            {
                return Tr("In order to use this feature, you must configure SQL Logging on the server preferences form. For more information please visit <a href='https://sms-gateway.example/p_2378-sql-sms-logging.html'>https://sms-gateway.example/p_2378-sql-sms-logging.html</a>.");
            }

            // A missing format, or "html" in any letter case, falls through to the page. The
            // Search button sets format to "html", and a first page load sends no format at all.
            if (actionParams.ContainsKey("format") && actionParams["format"].ToString().ToLowerInvariant() != "html")
            {
                // Without both keys, a non-HTML request is still answered with the HTML page, not
                // with an export.
                if (actionParams.ContainsKey("toexport") && actionParams.ContainsKey("repDirection"))
                {
                    return Export(actionParams["format"].ToString().ToLowerInvariant(), actionParams["toexport"].ToString().ToLowerInvariant(), actionParams["repDirection"].ToString().ToLowerInvariant(), actionParams, null, db);
                }
            }

            ArrayList rows;
            string sqlError;
            System.Text.StringBuilder sb = new StringBuilder();
            StringBuilder data = new StringBuilder();
            // The form posts back to the same menu item, which is why the hidden CONTENT, target
            // and editMenuItem fields are set; the script on each button fills in the empty format
            // field.
            data.Append("<FORM ACTION=/default METHOD=POST name='searchform'>\r\n");
            data.Append("<INPUT TYPE='HIDDEN' NAME='layout' VALUE='SINGLEWINDOW'>");
            data.Append("<INPUT TYPE='HIDDEN' NAME='CONTENT' VALUE='CUSTOMMENU'>");
            data.Append("<INPUT TYPE='hidden' NAME='target' VALUE='reporting'>");
            data.Append("<INPUT TYPE='hidden' NAME='editMenuItem' VALUE='Reporting'>");
            data.Append("<INPUT TYPE='hidden' NAME='format' VALUE=''>");
            // Defaults to "messages"; only the Export Summary button changes it to "summary".
            data.Append("<INPUT TYPE='hidden' NAME='toexport' VALUE='messages'>");
            data.Append("<table>");
            data.Append("<tr>");
            data.Append("<td>" + Tr("Direction") + ":</td><td>");
            data.Append("<SELECT name=repDirection>");
            string selectedin = "";
            // Outbound is preselected unless the request asked for exactly "in"; a first load
            // therefore shows Outbound.
            string selectedout = "SELECTED";
            if (actionParams.ContainsKey("repDirection") && ((string)actionParams["repDirection"]) == "in")
            {
                selectedin = "SELECTED";
                selectedout = "";
            }
            data.Append("<Option value=in " + selectedin + ">" + Tr("Inbound") + "</option>");
            data.Append("<Option value=out " + selectedout + ">" + Tr("Outbound") + "</option>");
            data.Append("</SELECT>");
            data.Append("</td>");
            List<string> users = new List<string>();
            // The user list is the union of user names from both tables. The outbox loop skips
            // names already taken from the inbox, and the final Sort orders the merged list. A
            // failed query simply contributes no names.
            if (db.mExec("Select username from inbox group by username order by username", out rows, out sqlError))
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    users.Add(((string[])rows[i])[0]);
                }
            }
            if (db.mExec("Select username from outbox group by username order by username", out rows, out sqlError))
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    string usr = ((string[])rows[i])[0];
                    if (!users.Contains(usr))
                    {
                        users.Add(usr);
                    }
                }
            }
            users.Sort();

            List<string> operators = new List<string>();
            // Operators are merged from both tables the same way, with duplicates skipped by
            // Contains.
            if (db.mExec("SELECT DISTINCT operator FROM inbox", out rows, out sqlError))
            {
                foreach (string[] row in rows)
                {
                    if (!operators.Contains(row[0]))
                    {
                        operators.Add(row[0]);
                    }
                }
            }
            if (db.mExec("Select distinct operator from outbox", out rows, out sqlError))
            {
                foreach (string[] row in rows)
                {
                    if (!operators.Contains(row[0]))
                    {
                        operators.Add(row[0]);
                    }
                }
            }
            operators.Sort();
            // "-" matches no option when nothing was requested, so "All users" is the option shown
            // as selected.
            string selectedUser = "-";
            if (actionParams.ContainsKey("repUser"))
            {
                selectedUser = (string)actionParams["repUser"];
            }
            if ((string)actionParams["GUIUSERNAME"] != "admin")
            {
                // A non-admin user gets no user or operator dropdown. Their own name and "_All" go
                // into hidden fields, so the next post still filters on that user and on all
                // operators.
                users.Clear();
                users.Add((string)actionParams["GUIUSERNAME"]);
                selectedUser = (string)actionParams["GUIUSERNAME"];
                data.Append("<INPUT TYPE='HIDDEN' name='repUser' VALUE='" + selectedUser + "'>");
                data.Append("<INPUT TYPE='HIDDEN' name='repOperator' VALUE='_All'>");
            }
            else
            {
                // "_All" is the value the WHERE builders and the result methods treat as no user
                // filter.
                sb.Append("<Option value='_All'>" + Tr("All users") + "</Option>");
                for (int i = 0; i < users.Count; i++)
                {
                    string selectedstr = "";
                    if (users[i] == selectedUser)
                    {
                        selectedstr = "SELECTED";
                    }
                    sb.Append("<Option value='" + users[i] + "' " + selectedstr + ">" + users[i] + "</option>");
                }
                data.Append("<td>" + Tr("User") + ":</td><td>");
                data.Append("<SELECT name=repUser>");
                data.Append(sb);
                data.Append("</SELECT>");
                data.Append("</td>");
                data.Append("<td>" + Tr("Operator") + ":</td><td>");
                data.Append("<SELECT name='repOperator'>");
                // The "_All" option is always the preselected one; the operator from the previous
                // request is not marked again.
                data.Append("<Option value='_All' selected>All operators</option>");
                foreach (string oper in operators)
                {
                    data.Append("<Option value='" + oper + "'>" + oper + "</option>");
                }
                data.Append("</SELECT>");
            }
            data.Append("<td>" + Tr("Time") + ":</td><td>");
            // The server's dateFormat parameter formats the default range, which runs from one
            // month before now up to now. Values sent by the user replace either end and are
            // HTML-encoded before being written into the value attribute.
            string dateformat = Server.GetParameter("dateFormat").ToString();
            string starttimestr = DateTime.Now.AddMonths(-1).ToString(dateformat);
            if (actionParams.ContainsKey("repStartTime"))
            {
                starttimestr = (string)actionParams["repStartTime"];
            }
            data.Append("<Input type=text name=repStartTime size=16 value='" + System.Net.WebUtility.HtmlEncode(starttimestr) + "'>");
            data.Append("</td>");
            data.Append("<td>-</td><td>");
            string stoptimestr = DateTime.Now.ToString(dateformat);
            if (actionParams.ContainsKey("repStopTime"))
            {
                stoptimestr = (string)actionParams["repStopTime"];
            }
            data.Append("<Input type=text name=repStopTime size=16 value='" + System.Net.WebUtility.HtmlEncode(stoptimestr) + "'>");
            data.Append("</td>");
            data.Append("<td>");
            data.Append("<Input type='submit' name='operation' value='Search' onclick=\"document.searchform.format.value='html';return true\">");
            // Both export buttons point the form at reporting.csv, set format to "csv" and choose
            // summary or messages. The post comes back through ReportGui and is routed to Export
            // because format is not "html".
            data.Append("<Input type='button' name='operation' value='Export Summary' onclick=\"document.searchform.action='reporting.csv';document.searchform.format.value='csv';document.searchform.toexport.value='summary';document.searchform.submit();return true;\">");
            data.Append("<Input type='button' name='operation' value='Export Messages' onclick=\"document.searchform.action='reporting.csv';document.searchform.format.value='csv';document.searchform.toexport.value='messages';document.searchform.submit();return true;\">");
            data.Append("</td>");
            data.Append("</tr>");
            data.Append("</table>");
            data.Append(sqlError);
            data.Append("<br>");
            // Both calls return empty strings when repDirection is absent, so a first page load
            // shows only the form.
            data.Append(ReportSummary(actionParams, db));
            data.Append("<br><br>");
            data.Append(ReportResults(actionParams, db));
            // Disconnects only after both report tables are built, since each of them queries db.
            db.disConnect();
            data.Append("</FORM>");
            return data.ToString();
        }

        /// <summary>
        /// Builds the export query from toExport and repDirection, then renders it in the requested
        /// format. A db passed in is used as-is, with no connect or connected check. Only when none
        /// is given does it fetch and connect the shared connection.
        /// </summary>
        public override string Export(string format, string toExport, string repDirection, CyneTra.ozHashtable actionParams, System.Xml.XmlTextWriter xm, ozDatabase.ozSQL db = null)
        {
            if (db == null)
            {
                object par = Server.GetParameter("reportDBConn");
                if (par != null)
                {
                    db = ((ozDatabase.ozSQL)par);
                }
                if (db != null && !db.connected)
                {
                    db.connect();
                }
                if (db == null || !db.connected)
                {
                    return Tr("In order to use this feature, you must configure SQL Logging on the server preferences form. For more information please visit <a href=https://sms-gateway.example/index.php?owpn=2378>https://sms-gateway.example/index.php?owpn=2378</a>.");
                }
            }
            string sql = "";
            // Any toExport other than "messages" or "summary" leaves sql empty.
            switch (toExport)
            {
                case "messages":
                    {
                        if (repDirection == "in")
                        {
                            sql = "SELECT username, msgtype, msgid, sender, receiver, msgdata, senttime, receivedtime FROM inbox " + GetInboxWhere(actionParams) + " ORDER BY receivedtime desc";
                        }
                        else
                        {
                            sql = "SELECT username, msgtype, msgid, callbackid, sender, receiver, msgdata, acceptedfordeliverytime, deliveredtonetworktime, deliveredtohandsettime, operator, status, errormessage FROM outbox " + GetOutboxWhere(actionParams) + " ORDER BY acceptedfordeliverytime desc";
                        }
                        break;
                    }
                case "summary":
                    {
                        if (repDirection == "in")
                        {
                            sql = "SELECT username, count(msgid) as messages FROM inbox " + GetInboxWhere(actionParams) + " GROUP BY username";
                        }
                        else
                        {
                            // The outbound summary always groups by operator as well, unlike
                            // GetOutboxSummary, which adds operator only for "_All" users.
                            sql = "SELECT username, count(msgid) as messages, operator FROM outbox " + GetOutboxWhere(actionParams) + " GROUP BY username, operator";
                        }
                        break;
                    }
            }
            switch (format)
            {
                case "csv":
                    return db.PrintSqlToCsv(sql, true);
                case "xml":
                    // For XML the element name depends on the export: "user" for the per-user
                    // summary rows and "message" for message rows.
                    if (toExport == "summary")
                    {
                        return db.PrintSqlToXml(sql, "user", xm);
                    }
                    else
                    {
                        return db.PrintSqlToXml(sql, "message", xm);
                    }
                // Formats other than "csv" and "xml" produce an empty export.
                default:
                    return string.Empty;
            }
        }

        private string ReportSummary(CyneTra.ozHashtable actionParams, ozDatabase.ozSQL db)
        {
            if (actionParams == null)
            {
                return string.Empty;
            }
            // Any repDirection other than "in" is treated as outbound, which matches the page's
            // default selection.
            if (actionParams.ContainsKey("repDirection"))
            {
                if (actionParams.GetString("repDirection") == "in")
                {
                    return GetInboxSummary(actionParams, db);
                }
                else
                {
                    return GetOutboxSummary(actionParams, db);
                }
            }
            return "";
        }

        private string GetInboxSummary(CyneTra.ozHashtable actionParams, ozDatabase.ozSQL db)
        {
            // Counts messages per user within the filters; a filtered single user therefore yields
            // at most one row.
            string sql = "SELECT  username, count(msgid) as messages FROM inbox " + GetInboxWhere(actionParams) + " GROUP BY username";
            return db.printSQL(sql, new ozDatabase.trType(Tr), false);
        }

        private string GetOutboxSummary(CyneTra.ozHashtable actionParams, ozDatabase.ozSQL db)
        {
            string sql = "";
            // Listing all users also splits the counts by operator; a single user's counts are
            // grouped by user only.
            if (actionParams.GetString("repUser") == "_All")
            {
                sql = "SELECT username, operator, count(msgid) as messages FROM outbox " + GetOutboxWhere(actionParams) + " GROUP BY username, operator";
            }
            else
            {
                sql = "SELECT username, count(msgid) as messages FROM outbox " + GetOutboxWhere(actionParams) + " GROUP BY username";
            }
            return db.printSQL(sql, new ozDatabase.trType(Tr), false);
        }

        public string ReportResults(Hashtable actionParams, ozDatabase.ozSQL db)
        {
            if (actionParams == null)
            {
                return string.Empty;
            }
            // The cast assumes the caller passes a CyneTra.ozHashtable, as ReportGui does.
            CyneTra.ozHashtable parms = (CyneTra.ozHashtable)actionParams;
            if (parms.ContainsKey("repDirection"))
            {
                if (parms.GetString("repDirection") == "in")
                {
                    return GetInboxResults(parms, db);
                }
                else
                {
                    return GetOutboxResults(parms, db);
                }
            }
            return "";
        }

        private string GetInboxResults(CyneTra.ozHashtable actionParams, ozDatabase.ozSQL db)
        {
            string sql = "";
            // The all-users view adds msgid, senttime and operator; a single user's view leaves
            // out those three columns but keeps username.
            if (actionParams.GetString("repUser") == "_All")
            {
                sql = "SELECT username, msgtype, msgid, sender, receiver, msgdata, senttime, receivedtime, operator FROM inbox " + GetInboxWhere(actionParams) + " ORDER BY receivedtime desc";
            }
            else
            {
                sql = "SELECT username, msgtype, sender, receiver, msgdata, receivedtime FROM inbox " + GetInboxWhere(actionParams) + " ORDER BY receivedtime desc";
            }
            return db.printSQL(sql, new ozDatabase.trType(Tr), true);
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted SQL literal. For example,
        /// o'neil becomes o''neil, and null becomes an empty literal.
        /// </summary>
        private static string SqlValue(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Requires at least one letter, digit or underscore, so a bare "p_" key or a key with
        /// spaces or punctuation after the prefix never becomes a condition.
        /// </summary>
        private static bool IsColumnName(string name)
        {
            return Regex.IsMatch(name, "^[A-Za-z0-9_]+$");
        }

        /// <summary>
        /// Turns the request parameters into a WHERE clause for the inbox table, or into an empty
        /// string when no filter applies. Any "p_&lt;column&gt;" key with a non-empty value becomes
        /// a LIKE condition on that column. After those come the user, operator and time
        /// conditions, with the time range filtering on receivedtime.
        /// </summary>
        private static string GetInboxWhere(CyneTra.ozHashtable actionParams)
        {
            List<string> conditions = new List<string>();
            foreach (object key in actionParams.Keys)
            {
                // The value is taken as a LIKE pattern, so any % or _ in it acts as a wildcard.
                // For example, p_sender = "+36%" gives (sender like '+36%').
                if (key.ToString().StartsWith("p_") && actionParams[key].ToString() != "" && IsColumnName(key.ToString().Substring(2)))
                {
                    string condition = string.Format("{0} like '{1}'", key.ToString().Substring(2), SqlValue(actionParams[key]));
                    conditions.Add(condition);
                }
            }
            // "_All" skips the condition; any other value, including an empty one, filters on
            // equality.
            if (actionParams.GetString("repUser") != "_All")
            {
                conditions.Add("username='" + SqlValue(actionParams.GetString("repUser")) + "' ");
            }
            if (actionParams.GetString("repOperator") != "_All")
            {
                conditions.Add("operator='" + SqlValue(actionParams.GetString("repOperator")) + "' ");
            }

            // An empty start or stop time leaves that end of the range open.
            if (actionParams.GetString("repStartTime") != "")
            {
                conditions.Add("receivedtime>='" + SqlValue(actionParams.GetString("repStartTime")) + "' ");
            }
            if (actionParams.GetString("repStopTime") != "")
            {
                conditions.Add("receivedtime<='" + SqlValue(actionParams.GetString("repStopTime")) + "' ");
            }
            string whereStr = "";
            if (conditions.Count > 0)
            {
                whereStr = "WHERE ";
                // Each condition is wrapped in parentheses and joined with AND. For example,
                // p_sender "+36%" and repUser "o'neil" give WHERE (sender like '+36%') AND
                // (username='o''neil' ).
                for (int i = 0; i < conditions.Count; i++)
                {
                    if (i > 0)
                    {
                        whereStr += " AND ";
                    }
                    whereStr += "(" + conditions[i] + ")";
                }
            }
            return whereStr;
        }
        /// <summary>
        /// Builds the same clause as GetInboxWhere for the outbox table, but the time range filters
        /// on acceptedfordeliverytime instead of receivedtime.
        /// </summary>
        private static string GetOutboxWhere(CyneTra.ozHashtable actionParams)
        {
            List<string> conditions = new List<string>();
            foreach (object key in actionParams.Keys)
            {
                if (key.ToString().StartsWith("p_") && actionParams[key].ToString() != "" && IsColumnName(key.ToString().Substring(2)))
                {
                    string condition = string.Format("{0} like '{1}'", key.ToString().Substring(2), SqlValue(actionParams[key]));
                    conditions.Add(condition);
                }
            }
            if (actionParams.GetString("repUser") != "_All")
            {
                conditions.Add("username='" + SqlValue(actionParams.GetString("repUser")) + "' ");
            }
            if (actionParams.GetString("repOperator") != "_All")
            {
                conditions.Add("operator='" + SqlValue(actionParams.GetString("repOperator")) + "' ");
            }
            if (actionParams.GetString("repStartTime") != "")
            {
                conditions.Add("acceptedfordeliverytime>='" + SqlValue(actionParams.GetString("repStartTime")) + "' ");
            }
            if (actionParams.GetString("repStopTime") != "")
            {
                conditions.Add("acceptedfordeliverytime<='" + SqlValue(actionParams.GetString("repStopTime")) + "' ");
            }
            string whereStr = "";
            if (conditions.Count > 0)
            {
                whereStr = "WHERE ";
                for (int i = 0; i < conditions.Count; i++)
                {
                    if (i > 0)
                    {
                        whereStr += " AND ";
                    }
                    whereStr += "(" + conditions[i] + ")";
                }
            }    
            return whereStr;
        }

        /// <summary>
        /// Results are newest first by acceptance time, even though the single-user column list
        /// does not show acceptedfordeliverytime.
        /// </summary>
        private string GetOutboxResults(CyneTra.ozHashtable actionParams, ozDatabase.ozSQL db)
        {
            string sql = "";
            // The all-users view adds msgid, callbackid, acceptedfordeliverytime, operator and
            // cost to the single-user columns.
            if (actionParams.GetString("repUser") == "_All")
            {
                sql = "SELECT username, msgtype, msgid, callbackid, sender, receiver, msgdata, acceptedfordeliverytime, deliveredtonetworktime, deliveredtohandsettime, operator, status, errormessage, cost FROM outbox " + GetOutboxWhere(actionParams) + " ORDER BY acceptedfordeliverytime desc";
            }
            else
            {
                sql = "SELECT username, msgtype, sender, receiver, msgdata, deliveredtonetworktime, deliveredtohandsettime, status, errormessage FROM outbox " + GetOutboxWhere(actionParams) + " ORDER BY acceptedfordeliverytime desc";
            }
            return db.printSQL(sql, new ozDatabase.trType(Tr), true);
        }

        /// <summary>
        /// The report form is handled entirely through OnMenuItemClick, so direct form posts always
        /// get an empty reply.
        /// </summary>
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            return "";
        }
        
    }
}

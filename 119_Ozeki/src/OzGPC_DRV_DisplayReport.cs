/*
 * Builds a message report view from the message report database, and can fill that database with
 * random test rows. Display passes the filter to getData. getData picks a query by Format, runs it
 * through DataSource.DatabaseConnection and turns the result rows into an OzDRV_DataSource of
 * label-to-count pairs. For day counts it pads the range with zeros. Display then renders one of
 * three views and assigns it to Content: a table with a CSV download link, a bar chart with a
 * summary, or a pie chart with a colour legend. Test generation runs as a background job guarded
 * by _inProgress, and it reuses connection and route lists cached in fields.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_DRV_DisplayReport : OzGPC_Container
    {
        /// <summary>
        /// Set while genData runs so that only one test data generation runs per instance. It is
        /// checked both outside and inside the lock in addTestDataToDBSynced.
        /// </summary>
        private bool _inProgress = false;
        /// <summary>
        /// IDs of connections implementing IOzSMSApplication, filled on first use by
        /// getRandomFromConnection. The shown code never refreshes it, so connections added later
        /// are not picked.
        /// </summary>
        private string[] _fromConnectionIDs = null;
        /// <summary>
        /// IDs of connections implementing IOzSMSConnection or IOzSMSNetConnection, filled on first
        /// use by getRandomToConnection and then reused.
        /// </summary>
        private string[] _toConnectionIDs = null;
        /// <summary>
        /// Routing rule names, filled on first use by getRandomRoute and then reused for every
        /// generated row.
        /// </summary>
        private string[] _routenames = null;
        /// <summary>
        /// Must be assigned before Display or CreateTestData. Every query path dereferences its SQL
        /// builders, M.LogSource and DatabaseConnection.
        /// </summary>
        public OzMessageReporter_Database DataSource;
        public string FilterToConnectionID;


        /// <summary>
        /// Stacks the pie chart above a legend table. The legend keys are colour swatch HTML built
        /// alongside the slices.
        /// </summary>
        private OzGPC displayUserSplitDataAsPieChart(OzDRV_DataSource dataSource)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "10px";

            OzDRV_DataSource dataSourceWithColout;
            // The pie chart call must come first, because it fills dataSourceWithColout through
            // the out parameter that the table on the next line reads.
            l.Add(displayUserSplitPieChart(dataSource, out dataSourceWithColout));
            l.Add(getDataAsTable(dataSourceWithColout, "State", "Count", "350px", "200px"));
            return l;
        }

        /// <summary>
        /// Builds one slice per entry in dataSource.Data and, in parallel, a legend entry keyed by
        /// HTML. The running index i gives each slice its colour from MakeColor, and the legend
        /// reuses that same colour.
        /// </summary>
        private OzGPC displayUserSplitPieChart(OzDRV_DataSource dataSource, out OzDRV_DataSource dataSourceWithColout)
        {
            dataSourceWithColout = new OzDRV_DataSource();

            PieChartInfo info = new PieChartInfo();
            info.Type = PieChartType.Pie;

            int i = 0;
            foreach (KeyValuePair<string, int> kv in dataSource.Data)
            {
                PieChartData data = new PieChartData();
                data.Label = kv.Key.ToString();
                data.Color = PieChartData.MakeColor(i);
                data.Value = kv.Value;

                // The legend key is a coloured span followed by the readable state name. For
                // example, entry 0, "created" with count 3, becomes a span in MakeColor(0)'s hex
                // colour, then "Created", with value 3.
                string colout = "<span style='background-color:" + data.Color.ToHexString() + "; margin-right: 5px;padding-right: 5px;'>&nbsp;</span>" +
                    "<span>" + getNiceLabelName(kv.Key) + "</span>";
                dataSourceWithColout.Data.Add(colout, kv.Value);

                info.Add(data);
                i++;
            }

            OzGPC chart = new OzGPC_PieChart(info);
            chart.CSS.Box.Width = "350px";
            chart.CSS.Box.Height = "350px";
            chart.CSSUpdate();
            return chart;
        }


        /// <summary>
        /// Maps the status values written by createTestMessageSQL to display text. The empty string
        /// becomes "Unknown". Any other value, including null, which matches no case, is returned
        /// unchanged.
        /// </summary>
        private string getNiceLabelName(string oldvalue)
        {
            switch (oldvalue)
            {
                case "created": return "Created";
                case "sending": return "Send started";
                case "deliverytoconnectionsuccess": return "Sent to network";
                case "deliverytoconnectionfailed": return "Could not send to network";
                case "deliverytorecipientsuccess": return "Delivered to recipient";
                case "deliverytorecipientfailed": return "Delivery to recipient failed";
                case "": return "Unknown";
                default:
                    return oldvalue;
            }
        }


        /// <summary>
        /// Display uses this for every Format that is not one of the two message count formats.
        /// </summary>
        private OzGPC displayDataAsPieChart(OzDRV_DataSource dataSource)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "10px";

            OzDRV_DataSource dataSourceWithColout;
            l.Add(displayPieChart(dataSource, out dataSourceWithColout));
            l.Add(getDataAsTable(dataSourceWithColout, "State", "Count", "350px", "200px"));
            return l;
        }

        /// <summary>
        /// Works like displayUserSplitPieChart. Each key/value pair becomes a slice with colour
        /// MakeColor(i), plus a legend row of swatch and readable label with the same count, in
        /// dictionary enumeration order.
        /// </summary>
        private OzGPC displayPieChart(OzDRV_DataSource dataSource, out OzDRV_DataSource dataSourceWithColout)
        {
            dataSourceWithColout = new OzDRV_DataSource();

            PieChartInfo info = new PieChartInfo();
            info.Type = PieChartType.Pie;

            int i = 0;
            foreach (KeyValuePair<string, int> kv in dataSource.Data)
            {
                PieChartData data = new PieChartData();
                data.Label = kv.Key.ToString();
                data.Color = PieChartData.MakeColor(i);
                data.Value = kv.Value;

                string colout = "<span style='background-color:" + data.Color.ToHexString() + "; margin-right: 5px;padding-right: 5px;'>&nbsp;</span>" +
                    "<span>" + getNiceLabelName(kv.Key) + "</span>";
                dataSourceWithColout.Data.Add(colout, kv.Value);

                info.Add(data);
                i++;
            }

            OzGPC chart = new OzGPC_PieChart(info);
            chart.CSS.Box.Width = "350px";
            chart.CSS.Box.Height = "350px";
            chart.CSSUpdate();
            return chart;

        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, so O'Neil becomes
        /// O''Neil. Null is returned as null.
        /// </summary>
        private string escapeSqlValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Builds its query through DataSource.SQL_DeliveryState with the same filter rules as
        /// getDeliveryStateFromDB, then reads rows of key and count.
        /// </summary>
        private OzDRV_DataSource getUserDistributionFromDB(OzDRV_FilterData filter)
        {
            OzDRV_DataSource dataSource = new OzDRV_DataSource();

            string sql = null;
            string sqlextra = "";

            // A non-empty ConnectionID adds a clause matching either direction. That clause is
            // ANDed onto whichever Item clause is chosen below, or used alone for "All messages".
            if (!String.IsNullOrEmpty(filter.ConnectionID))
            {
                sqlextra = " and (toconnection='" + escapeSqlValue(filter.ConnectionID) + "' or fromconnection='" + escapeSqlValue(filter.ConnectionID) + "')";
            }

            // filter.Item must not be null, because StartsWith is called on it below. The Item
            // checks run in sequence and the last match sets sql.
            if (filter.Item == "All messages")
            {
                sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, sqlextra);
            }

            if (filter.Item.StartsWith("Connection:"))
            {
                // For Item "Connection: con1" this gives "con1". Replace removes every occurrence
                // of the prefix text, not just the leading one.
                string connectionName = escapeSqlValue(filter.Item.Replace("Connection: ", ""));

                // "In" matches rows whose toconnection is the name, and "Out" matches
                // fromconnection. Any other Direction, including null, matches either column.
                if (filter.Direction == "In")
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and toconnection='" + connectionName + "' " + sqlextra);
                }
                else if (filter.Direction == "Out")
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and fromconnection='" + connectionName + "' " + sqlextra);
                }
                else
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and (fromconnection='" + connectionName + "' or toconnection='" + connectionName + "') " + sqlextra);
                }
            }

            if (filter.Item.StartsWith("Route:"))
            {
                // For Item "Route: r1" the filter becomes route='r1', escaped like the connection
                // name.
                string r = escapeSqlValue(filter.Item.Replace("Route: ", ""));
                sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and route='" + r + "' " + sqlextra);
            }



            // An Item matching none of the three forms leaves sql null, so an empty data source is
            // returned without touching the database.
            if (String.IsNullOrEmpty(sql))
            {
                return dataSource;
            }
            var command = OzC_Database.CreateSQLCommand(sql);
            command.Later = true;
            command.LogSource = DataSource.M.LogSource;

            // Without a database connection the built command is dropped and the result stays
            // empty.
            if (DataSource.DatabaseConnection == null)
            {
                return dataSource;
            }


            // The results and any error are read from the returned command object rather than from
            // the one passed in.
            var finishedCommand = DataSource.DatabaseConnection.ExecuteAndWait(command);
            // Query errors are logged under the GPC log source and yield an empty data source, so
            // the view shows an empty chart instead of throwing.
            if (finishedCommand.ExceptionObject != null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            var columnNames = finishedCommand.ColumnNames;          
            string[][] results = finishedCommand.Results;
            if (results == null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            // Column 0 becomes the key and column 1 is parsed as an int count. Any row that throws
            // here, for example from a non-numeric count, a short row or a rejected Add, is
            // skipped silently, so the remaining rows still appear.
            foreach (string[] result in results)
            {
                try
                {
                    string day = result[0];
                    int count = int.Parse(result[1]);
                    dataSource.Data.Add(day, count);
                }
                catch
                {

                }
            }


            return dataSource;
        }


        /// <summary>
        /// Produces status-to-count pairs for the delivery success pie. Its keys are the raw status
        /// values that getNiceLabelName turns into legend text.
        /// </summary>
        private OzDRV_DataSource getDeliveryStateFromDB(OzDRV_FilterData filter)
        {
            OzDRV_DataSource dataSource = new OzDRV_DataSource();

            string sql = null;
            string sqlextra = "";

            // Same filter construction as the other two query methods. Changes to the filter rules
            // need to be made in all three to keep the reports consistent.
            if (!String.IsNullOrEmpty(filter.ConnectionID))
            {
                sqlextra = " and (toconnection='" + escapeSqlValue(filter.ConnectionID) + "' or fromconnection='" + escapeSqlValue(filter.ConnectionID) + "')";
            }

            if (filter.Item == "All messages")
            {
                sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, sqlextra);
            }

            if (filter.Item.StartsWith("Connection:"))
            {
                string connectionName = escapeSqlValue(filter.Item.Replace("Connection: ", ""));

                if (filter.Direction == "In")
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and toconnection='" + connectionName + "' " + sqlextra);
                }
                else if (filter.Direction == "Out")
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and fromconnection='" + connectionName + "' " + sqlextra);
                }
                else
                {
                    sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and (fromconnection='" + connectionName + "' or toconnection='" + connectionName + "') " + sqlextra);
                }
            }

            if (filter.Item.StartsWith("Route:"))
            {
                string r = escapeSqlValue(filter.Item.Replace("Route: ", ""));
                sql = DataSource.SQL_DeliveryState(filter.Dayfrom, filter.Dayto, " and route='" + r + "' " + sqlextra);
            }



            // No recognised Item means no query and an empty result.
            if (String.IsNullOrEmpty(sql))
            {
                return dataSource;
            }
            var command = OzC_Database.CreateSQLCommand(sql);
            command.Later = true;
            command.LogSource = DataSource.M.LogSource;

            if (DataSource.DatabaseConnection == null)
            {
                return dataSource;
            }


            // Failures are logged and turned into an empty result, the same as in the other query
            // methods.
            var finishedCommand = DataSource.DatabaseConnection.ExecuteAndWait(command);
            if (finishedCommand.ExceptionObject != null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            var columnNames = finishedCommand.ColumnNames;
            string[][] results = finishedCommand.Results;
            if (results == null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            // Rows that fail to parse or add are dropped silently, leaving the remaining states in
            // the pie.
            foreach (string[] result in results)
            {
                try
                {
                    string day = result[0];
                    int count = int.Parse(result[1]);
                    dataSource.Data.Add(day, count);
                }
                catch
                {

                }
            }


            return dataSource;
        }




        /// <summary>
        /// Produces day-to-count pairs from DataSource.SQL_MessageCount. getData looks the keys up
        /// as yyyy-MM-dd strings, so days formatted any other way would show as zero.
        /// </summary>
        private OzDRV_DataSource getMessageCountFromDB(OzDRV_FilterData filter)
        {
            OzDRV_DataSource dataSource = new OzDRV_DataSource();

            string sql = null;
            string sqlextra = "";

            if (!String.IsNullOrEmpty(filter.ConnectionID))
            {
                // Restricts counts to messages sent to or from the given connection, on top of the
                // Item clause.
                sqlextra = " and (toconnection='" + escapeSqlValue(filter.ConnectionID) + "' or fromconnection='" + escapeSqlValue(filter.ConnectionID) + "')";
            }

            if (filter.Item == "All messages")
            {
                sql = DataSource.SQL_MessageCount(filter.Dayfrom, filter.Dayto, sqlextra);
            }

            if (filter.Item.StartsWith("Connection:"))
            {
                string connectionName = escapeSqlValue(filter.Item.Replace("Connection: ", ""));

                if (filter.Direction == "In")
                {
                    // Counts only messages whose toconnection is the chosen connection.
                    sql = DataSource.SQL_MessageCount(filter.Dayfrom, filter.Dayto, " and toconnection='" + connectionName + "' " + sqlextra);
                }
                else if (filter.Direction == "Out")
                {
                    sql = DataSource.SQL_MessageCount(filter.Dayfrom, filter.Dayto, " and fromconnection='" + connectionName + "' " + sqlextra);
                }
                else
                {
                    sql = DataSource.SQL_MessageCount(filter.Dayfrom, filter.Dayto, " and (fromconnection='" + connectionName + "' or toconnection='" + connectionName + "') " + sqlextra);
                }
            }

            if (filter.Item.StartsWith("Route:"))
            {
                string r = escapeSqlValue(filter.Item.Replace("Route: ", ""));
                sql = DataSource.SQL_MessageCount(filter.Dayfrom, filter.Dayto, " and route='" + r + "' " + sqlextra);
            }



            // An unrecognised Item returns no days. getData then fills every day of the range with
            // 0.
            if (String.IsNullOrEmpty(sql))
            {
                return dataSource;
            }
            var command = OzC_Database.CreateSQLCommand(sql);
            command.Later = true;
            command.LogSource = DataSource.M.LogSource;

            if (DataSource.DatabaseConnection == null)
            {
                return dataSource;
            }


            // Errors are logged and an empty set is returned. The caller still pads the range with
            // zeros.
            var finishedCommand = DataSource.DatabaseConnection.ExecuteAndWait(command);
            if (finishedCommand.ExceptionObject != null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            var columnNames = finishedCommand.ColumnNames;
            string[][] results = finishedCommand.Results;
            if (results == null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return dataSource;
            }

            // Each row is a day string and a count. Unparseable rows are skipped, and getData
            // treats those days as 0.
            foreach(string[] result in results)
            {
                try
                {
                    string day = result[0];
                    int count = int.Parse(result[1]);
                    dataSource.Data.Add(day, count);
                }
                catch
                {

                }
            }


            return dataSource;
        }


        /// <summary>
        /// Queues generation as a named job on the background CPU worker and returns at once, so
        /// the caller is not blocked by the many inserts.
        /// </summary>
        private void addTestDataToDB()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_DRV_DisplayReport/addTestDataToDB",
                new Action(addTestDataToDBSynced));
        }

        /// <summary>
        /// Double-checked guard. The first check leaves early without taking the lock. The second,
        /// inside the lock, catches a run that started between the check and acquiring the lock.
        /// </summary>
        private void addTestDataToDBSynced()
        {
            if (_inProgress)
            {
                return;
            }

            lock (this)
            {
                if (_inProgress)
                {
                    return;
                }
                _inProgress = true;
                try
                {

                    // Every exception from generation is swallowed, for example when there are no
                    // connections or routes to pick from. The flag below is therefore always
                    // reset, and a later request can run again.
                    genData();

                }
                catch
                {

                }
                _inProgress = false;
            }


        }

        /// <summary>
        /// Inserts random messages for 91 days, i from 0 through 90, running from 90 days ago up to
        /// today. Each day gets between 250 and 499 messages, and Saturdays and Sundays keep 20
        /// percent, so 400 becomes 80. One run can insert up to about 45,000 rows, one statement at
        /// a time.
        /// </summary>
        private void genData()
        {
            int ndaysgenerate = 90;
            int basemessagecountperday = 500;
            Random r = new Random();

            // start keeps the current time of day, so each day's messages cluster around that
            // clock time rather than around midnight.
            DateTime start = OzDateTime.Now.AddDays(-1 * ndaysgenerate);
            for (int i = 0; i <= ndaysgenerate; i++)
            {
                int messagecountperday = r.Next(basemessagecountperday / 2, basemessagecountperday);

                DateTime day = start.AddDays(i);
                if (day.DayOfWeek == DayOfWeek.Sunday || day.DayOfWeek == DayOfWeek.Saturday)
                {
                    messagecountperday = (int)(0.2 * messagecountperday);
                }

                for (int messageindex = 0; messageindex < messagecountperday; messageindex++)
                {
                    // Spreads create times from 12 hours before to just under 12 hours after the
                    // day's reference time, so some land on the neighbouring calendar day.
                    DateTime createDate = day.AddSeconds(r.Next(-1 * 12 * 3600, 12 * 3600));

                    string sql = createTestMessageSQL(createDate);
                    this.executeSQLCommand(sql);
                }
            }

        }

        /// <summary>
        /// Runs a statement and discards any result. A missing connection skips it silently, and a
        /// failure is logged and ignored, so generation continues with the next row.
        /// </summary>
        private void executeSQLCommand(string sql)
        {
            var command = OzC_Database.CreateSQLCommand(sql);
            command.Later = true;
            command.LogSource = DataSource.M.LogSource;

            if (DataSource.DatabaseConnection == null)
            {
                return;
            }


            var finishedCommand = DataSource.DatabaseConnection.ExecuteAndWait(command);
            if (finishedCommand.ExceptionObject != null)
            {
                string err = finishedCommand.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Error, err);
                return;
            }
        }

        /// <summary>
        /// Builds one INSERT into messagereport. Sent rows (95 percent) succeed at submit 90
        /// percent of the time, getting a success date 0 to 999 seconds after creation, a reference
        /// and a PDU count. Of those, 90 percent are delivered 1000 to 3999 seconds after creation.
        /// Failed submits get a failure date and message. Unsent rows stay "created" with NULL
        /// dates.
        /// </summary>
        private string createTestMessageSQL(DateTime createDate)
        {

            Random r = new Random();


            string createDateStr = createDate.ToString("yyyy-MM-dd HH:mm:ss");
            string messageid = this.getRandomMessageID();
            string fromconnection = escapeSqlValue(this.getRandomFromConnection());
            string fromaddress = this.getRandomPhoneNumber();
            string toconnection = escapeSqlValue(this.getRandomToConnection());
            string requestedconnection = toconnection;
            string toaddress = this.getRandomPhoneNumber();
            string messagetext = getRandomMessageText();
            string route = escapeSqlValue(getRandomRoute());

            bool sendStarted = getRandomSendAfterCreate();

            bool submitSuccess = getRandomSubmitSuccess();
            bool deliveredSuccess = getRandomDeliverySuccess();

            // Dates default to the unquoted SQL word NULL. When set, they are wrapped in quotes
            // below, so the INSERT receives either NULL or a quoted timestamp.
            string datedeliverytoconnectionsuccess = "NULL";
            string datedeliverytoconnectionfailed = "NULL";
            string deliverytoconnectionreference = "";
            string deliverytoconnectionstatusmessage = "";

            string datedeliverytorecipientsuccess = "NULL";
            string datedeliverytorecipientfailed = "NULL";
            string deliverytorecipientstatusmessage = "";

            string status = "created";
            string pducount = "0";

            // A fresh 95 percent draw decides whether the row leaves the "created" state.
            if (getRandomSendAfterCreate())
            {

                if (submitSuccess)
                {
                    datedeliverytoconnectionsuccess = "'" + createDate.AddSeconds(r.Next(1000)).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    deliverytoconnectionreference = CyneTraStrings.RandomString(8);
                    pducount = this.getRandomPDUCount();

                    status = "deliverytoconnectionsuccess";
                    if (deliveredSuccess)
                    {
                        // Delivery to the recipient only happens after a successful submit, so
                        // about 0.95 × 0.9 × 0.9, roughly 77 percent, of all rows end as
                        // delivered.
                        datedeliverytorecipientsuccess = "'" + createDate.AddSeconds(r.Next(1000, 4000)).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                        status = "deliverytorecipientsuccess";
                    }
                }
                else
                {
                    status = "deliverytoconnectionfailed";
                    datedeliverytoconnectionfailed = "'" + createDate.AddSeconds(r.Next(1000)).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    deliverytoconnectionstatusmessage = "Test data send failed";
                }
            }


            // Values are spliced in as quoted literals, in the same order as the column list. The
            // connection IDs and route have passed through escapeSqlValue, and the date columns
            // carry either NULL or a quoted string.
            string sql = "INSERT INTO messagereport " +
                "(messageid,fromconnection,fromaddress,requestedconnection,toconnection,toaddress,messagetext," +
                "route,datecreated," +
                "datedeliverytoconnectionsuccess,datedeliverytoconnectionfailed,deliverytoconnectionreference,deliverytoconnectionstatusmessage," +
                "datedeliverytorecipientsuccess,datedeliverytorecipientfailed,deliverytorecipientstatusmessage," +
                "status,pducount) " +
                "VALUES" +
                "('" + messageid + "','" + fromconnection + "','" + fromaddress + "','" + requestedconnection + "','" + toconnection + "','" + toaddress + "','" + messagetext + "'," +
                "'" + route + "'," +
                "'" + createDateStr + "'," +
                "" + datedeliverytoconnectionsuccess + "," + datedeliverytoconnectionfailed + ",'" + deliverytoconnectionreference + "','" + deliverytoconnectionstatusmessage + "'," +
                "" + datedeliverytorecipientsuccess + "," + datedeliverytorecipientfailed + ",'" + deliverytorecipientstatusmessage + "'," +
                "" +
                "'" + status + "','" + pducount + "')" +
                "";

            return sql;
        }

        private string getRandomMessageID()
        {
            return CyneTraStrings.CreateGUID();
        }

        private string getRandomPhoneNumber()
        {
            return "+" + CyneTraStrings.RandomIntString(10);
        }

        /// <summary>
        /// Picks uniformly from the cached application connection IDs. If there are none, Next(0)
        /// returns 0 and indexing the empty array throws, which ends the generation run in
        /// addTestDataToDBSynced.
        /// </summary>
        private string getRandomFromConnection()
        {
            if (_fromConnectionIDs == null)
            {
                List<OzC> connections = OzConnectionManager.Instance.Select().Where(x => x is IOzSMSApplication).Query();
                _fromConnectionIDs = connections.Select(x => x.ID).ToArray();
            }

            Random r = new Random();
            int index = r.Next(_fromConnectionIDs.Length);
            return _fromConnectionIDs[index];
        }
        /// <summary>
        /// Picks uniformly among connections implementing either SMS connection interface. An empty
        /// list throws the same way as for the from side.
        /// </summary>
        private string getRandomToConnection()
        {
            if (_toConnectionIDs == null)
            {
                List<OzC> connections = OzConnectionManager.Instance.Select().Where(x => x is IOzSMSConnection || x is IOzSMSNetConnection).Query();
                _toConnectionIDs = connections.Select(x => x.ID).ToArray();
            }

            Random r = new Random();
            int index = r.Next(_toConnectionIDs.Length);
            return _toConnectionIDs[index];
        }

        /// <summary>
        /// Picks uniformly among all routing rule names, cached on first call.
        /// </summary>
        private string getRandomRoute()
        {
            if (_routenames == null)
            {
                List<OzRoutingRule> routingrules = OzRoutingRuleManager.Instance.Select().Query();
                _routenames = routingrules.Select(x => x.Name).ToArray();
            }

            Random r = new Random();
            int index = r.Next(_routenames.Length);
            return _routenames[index];
        }

        /// <summary>
        /// Draws 0 to 99. Values 0 to 59 give 1 (60 percent), 60 to 79 give 2 (20 percent), 80 to
        /// 89 give 3 (10 percent), 90 to 94 give 4 (5 percent), and 95 to 99 give 5 (5 percent).
        /// </summary>
        private string getRandomPDUCount()
        {
            Random r = new Random();
            int i = r.Next(100);
            if (i < 60)
            {
                return "1";
            }
            if (i < 80)
            {
                return "2";
            }
            if (i < 90)
            {
                return "3";
            }
            if (i < 95)
            {
                return "4";
            }
            return "5";
        }

        /// <summary>
        /// True for draws 0 to 949 out of 1000, that is 95 percent.
        /// </summary>
        private bool getRandomSendAfterCreate()
        {
            Random r = new Random();
            int i = r.Next(1000);
            if (i < 950) return true;
            return false;
        }

        /// <summary>
        /// True for draws 0 to 89 out of 100, that is 90 percent.
        /// </summary>
        private bool getRandomSubmitSuccess()
        {
            Random r = new Random();
            int i = r.Next(100);
            if (i < 90) return true;
            return false;
        }

        /// <summary>
        /// True 90 percent of the time, the same distribution as the submit success draw.
        /// </summary>
        private bool getRandomDeliverySuccess()
        {
            Random r = new Random();
            int i = r.Next(100);
            if (i < 90) return true;
            return false;
        }


        /// <summary>
        /// Zero to nine words, each a random string of length 0 to 7, joined by single spaces. Zero
        /// words gives an empty text.
        /// </summary>
        private string getRandomMessageText()
        {
            Random r = new Random();
            int nwords = r.Next(10);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nwords; i++)
            {
                string s = CyneTraStrings.RandomString(r.Next(8));
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(s);

            }
            return sb.ToString();
        }

        /// <summary>
        /// The two pie formats return the query result unchanged. Every other format gets one entry
        /// per calendar day from Dayfrom through Dayto, in order, with 0 for days that have no row.
        /// </summary>
        private OzDRV_DataSource getData(OzDRV_FilterData filter)
        {
            OzDRV_DataSource res = new OzDRV_DataSource();

            if (filter.Format == "Delivery success (Pie)")
            {
                return this.getDeliveryStateFromDB(filter);
            }

            if (filter.Format == "User distribution (Pie)")
            {
                return this.getUserDistributionFromDB(filter);
            }


            OzDRV_DataSource messageCounts = this.getMessageCountFromDB(filter);

            // Both dates are parsed in the current culture and throw if unparseable. If Dayto is
            // before Dayfrom the loop never runs and the result is empty.
            DateTime start = DateTime.Parse(filter.Dayfrom);
            DateTime end = DateTime.Parse(filter.Dayto);

            for (DateTime d = start; d <= end; d = d.AddDays(1))
            {
                // For a three-day range with rows only for the middle day, this yields three
                // entries, the first and last with count 0.
                string day = d.ToString("yyyy-MM-dd");
                if (messageCounts.Data.ContainsKey(day))
                {
                    res.Data.Add(day, messageCounts.Data[day]);
                }
                else
                {
                    res.Data.Add(day, 0);
                }
            }

            return res;
        }

        /// <summary>
        /// Bar chart on top, with the Sum, Average, Min and Max summary below it.
        /// </summary>
        private OzGPC displayDataAsBarChart(OzDRV_DataSource dataSource)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "10px";
            l.Add(displayBarChart(dataSource));
            l.Add(getStatTable(dataSource));
            return l;
        }

        /// <summary>
        /// One bar per entry in dataSource.Data, in enumeration order. Only some bars keep their
        /// day label so the axis stays readable.
        /// </summary>
        private OzGPC displayBarChart(OzDRV_DataSource dataSource)
        {
            List<OzChartDataSet> chartData = new List<OzChartDataSet>();

            var chart = new OzGPC_BarChart();
            chart.CSS.Box.Width = "calc(100% - 40px)";
            chart.CSS.Box.Height = "calc(100% - 80px)";
            chart.CSS.Box.MaxWidth = "1000px";
            chart.CSS.Box.MaxHeight = "600px";
            chart.CSSUpdate();

            chart.Data.SetData(chartData);

            int i = 0;
            int len = dataSource.Data.Count;
            // Labels are kept on the first bar, the last bar and every indexstep-th bar. With 31
            // days, indexstep is 3, so bars 0, 3, 6 … 30 are labelled. With fewer than 10 bars,
            // indexstep is 0, i/0.0 is infinity and rounds to itself, so every bar keeps its
            // label.
            int indexstep = len / 10;
            foreach (KeyValuePair<string, int> kv in dataSource.Data)
            {
                string day = kv.Key;
                //skip X labels on the bars...2nd part of the condition is just to display the label (even if it is falls between 2 labels) for the last bar
                if (i != 0 && i != len - 1 && Math.Round(i / (double)indexstep) != i / (double)indexstep)
                {
                    day = "";
                }

                var barchartData = new OzChartDataSet(day, kv.Value);
                chartData.Add(barchartData);
                i++;
            }

            return chart;
        }



        /// <summary>
        /// Stacks the summary, the per-day table and the CSV download link.
        /// </summary>
        private OzGPC displayDataAsTable(OzDRV_DataSource dataSource)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "10px";

            l.Add(getStatTable(dataSource));
            l.Add(getDataAsTable(dataSource));
            l.Add(getDataAsFile(dataSource));
            return l;
        }

        /// <summary>
        /// Header row, then Sum, Average, Min and Max. Min and Max show the category they came
        /// from, for example "Max (day)", all taken from dataSource.GetStats.
        /// </summary>
        public OzGPC_Table getStatTable(OzDRV_DataSource dataSource)
        {
            OzGPC_Table table = new OzGPC_Table();
            table.CSS.Box.Width = "200px";
            table.CSS.Box.MarginLeft = "10px";
            table.CSSUpdate();
            table.AddClass("Database_Test");

            OzGPC_Label l1 = new OzGPC_Label("Summary");
            l1.CSS.Box.Width = "120px";
            l1.CSSUpdate();
            table.AddItem(l1, "auto", "auto");
            OzGPC_Label l2 = new OzGPC_Label("Value");
            table.AddItem(l2, "auto", "auto");
            table.AddRow();

            string mincat;
            int mincnt;
            string maxcat;
            int maxcnt;
            int sumcnt;
            int avgcnt;

            dataSource.GetStats(out mincat, out mincnt, out maxcat, out maxcnt, out sumcnt, out avgcnt);


            table.AddItemsRow(new string[] { "Sum", sumcnt.ToString() });
            table.AddItemsRow(new string[] { "Average", avgcnt.ToString() });
            table.AddItemsRow(new string[] { "Min (" + mincat + ")", mincnt.ToString() });
            table.AddItemsRow(new string[] { "Max (" + maxcat + ")", maxcnt.ToString() });


            return table;
        }

        /// <summary>
        /// The defaults suit the day/count listing. The pie views pass State/Count with a wider
        /// table and first column for the HTML legend keys.
        /// </summary>
        private OzGPC getDataAsTable(OzDRV_DataSource dataSource, string col1label = "Day", string col2label = "Count",
            string tableWidth = "200px", string col1width = "120px")
        {
            OzGPC_Table table = new OzGPC_Table();
            table.CSS.Box.Width = tableWidth;
            table.CSS.Box.MarginLeft = "10px";
            table.CSSUpdate();
            table.AddClass("Database_Test");

            OzGPC l1 = new OzGPC_Label(col1label);
            l1.CSS.Box.Width = col1width;
            l1.CSSUpdate();
            table.AddItem(l1, "auto", "auto");
            OzGPC l2 = new OzGPC_Label(col2label);
            table.AddItem(l2, "auto", "auto");
            table.AddRow();

            foreach (KeyValuePair<string, int> kv in dataSource.Data)
            {
                table.AddItemsRow(new string[] { kv.Key, kv.Value.ToString() });
            }

            return table;
        }

        /// <summary>
        /// Writes the data as CSV under WWWRoot/SMS/Reports and returns a link to it. If the
        /// directory cannot be created or the file cannot be saved, it returns OzGPC_Null, so the
        /// view simply has no link.
        /// </summary>
        private OzGPC getDataAsFile(OzDRV_DataSource dataSource)
        {
            string dir1 = System.IO.Path.Combine(OzFeatureWebserver.Config.WWWRoot, "SMS", "Reports");

            string err;
            if (!ZenbeNex.CreateDirIfNe(dir1, out err))
            {
                return new OzGPC_Null();
            }

            // A timestamp plus random digits gives each report its own file name, so repeated
            // reports do not overwrite each other.
            string fileName = "report_" + OzDateTime.NowStringAsFileName + "_" + CyneTraStrings.RandomIntString() + ".csv";

            // The separator comes from the current culture's list separator, such as a comma or
            // semicolon, so the file uses the same separator as that culture's list format.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string dblQuoteWithSep = '"' + separator + '"';

            // Each line is a 1-based row number, the key and the count, each in double quotes.
            // With a comma separator, a line reads "1","day","42".
            int rowindex = 1;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, int> kv in dataSource.Data)
            {
                sb.Append('"');
                sb.Append(rowindex++);
                sb.Append(dblQuoteWithSep);
                sb.Append(addSlashes(kv.Key));
                sb.Append(dblQuoteWithSep);
                sb.Append(addSlashes(kv.Value.ToString()));
                sb.AppendLine("\"");
            }
            string csv = sb.ToString();


            string err2;
            if (!ZenbeNex.SaveFile(System.IO.Path.Combine(dir1, fileName), csv, out err2))
            {
                return new OzGPC_Null();
            }
            else
            {
                // The link path mirrors the SMS/Reports directory created under WWWRoot above.
                string url = "/SMS/Reports/" + fileName;
                string label = "Download " + fileName;
                var l1 = new OzGPC_Hyperlink(url, label);
                l1.CSS.Box.MarginLeft = "10px";
                l1.CSSUpdate();
                return l1;
            }
        }

        /// <summary>
        /// Puts a backslash before each double quote, so a"b becomes a\"b inside the quoted CSV
        /// field.
        /// </summary>
        private string addSlashes(string s)
        {
            return s.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Sizes the container to fill its parent.
        /// </summary>
        public OzGPC_DRV_DisplayReport()
            : base()
        {
            base.CSS.Box.Width = "100%";
            base.CSS.Box.Height = "100%";
            base.CSSUpdate();
        }


        /// <summary>
        /// Queries synchronously on the calling thread, then picks the view by exact Format string.
        /// Any format other than the two message count ones falls through to the pie view. These
        /// strings must match those tested in getData. The new view replaces Content, and Refresh
        /// then redraws the control.
        /// </summary>
        public void Display(OzDRV_FilterData filter)
        {
            OzDRV_DataSource dataSource = getData(filter);
            OzGPC cnt;
            if(filter.Format == "Message count (Table)")
            {
                cnt = this.displayDataAsTable(dataSource);
            }
            else if(filter.Format == "Message count (Bar)")
            {
                cnt = this.displayDataAsBarChart(dataSource);
            }
            else
            {
                cnt = this.displayDataAsPieChart(dataSource);
            }
            this.Content = cnt;

            this.Refresh();
        }

        /// <summary>
        /// Returns immediately, with generation running in the background. A request made while a
        /// run is active is dropped by the _inProgress check.
        /// </summary>
        public void CreateTestData()
        {
            this.addTestDataToDB();
        }

    }
}

/*
 * Keeps an address book of contacts, contact groups and group memberships in the inherited
 * Contacts and Groups lists and mirrors every change to database tables through configurable SQL
 * templates. OnConfigure reads the connection settings and templates, and OnConnect starts a
 * background thread that connects and loads everything. One shared System.Timers.Timer then either
 * refreshes from the database every minute or retries the connection every 20 seconds. Create,
 * update, delete and membership calls fill template placeholders through PrepareSql and ReplaceId,
 * run them with ExecuteCommand, and then change the in-memory lists. Failures are logged and
 * returned as cr_GENERAL_ERROR instead of being thrown to the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ozAddressbookAPI;
using System.Windows.Forms;
using System.Threading;
using ozDatabase;
using System.Timers;
using CyneTra;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;

namespace zennoZa
{
    /// <summary>
    /// Address book handler whose in-memory lists are the working copy. The database is written on
    /// each change and read back by Load and Update.
    /// </summary>
    public class Main : OzAddressbookEventsImpl
    {
        /// <summary>
        /// Created on the first OnGetConfigformControl call and returned on every later call.
        /// </summary>
        private ConfigForm configForm;

        /// <summary>
        /// Fallback used by OnConfigure when the settings hold no ConnectionString entry.
        /// </summary>
        private const String dConnectionString = "Provider=SQLNCLI; Server=YourServer; Database=YourDatabase; UID=YourUsername; PWD=YourPassword;";
        //OleDb Connection for connecting to MSSQL.
        private string pConnectionString = "Provider=SQLNCLI; Server=YourServer; Database=YourDatabase; UID=YourUsername; PWD=YourPassword;";
        /// <summary>
        /// Passed to ozSQL.getConnectionType when db is built. CreateContact and CreateGroup also
        /// compare it, lower-cased, with "sqlserver" to decide whether a multi-statement create
        /// template is sent whole or split on ';'.
        /// </summary>
        private string pConnectionType = "OleDB";

        //Contact SQL
        private const string dDateFormatString = "yyyy-MM-dd HH:mm:ss";

        //Contact SQLs
        private const string dSQL_CLoad = "SELECT id, name, mobile, telephone, fax, email, im, other, comment, createTime FROM Contact;";
        /// <summary>
        /// The trailing SELECT scope_identity() makes the insert return the new row id.
        /// CreateContact reads it from the first column of the first result row.
        /// </summary>
        private const string dSQL_CCreate = "INSERT INTO Contact (name, mobile, telephone, fax, email, im, other, comment, createTime) VALUES ('$name', '$mobile', '$telephone', '$fax', '$email', '$im', '$other', '$comment', '$createTime');SELECT scope_identity();";
        /// <summary>
        /// $id is filled by ReplaceId, so a numeric id is written bare and any other id is quoted.
        /// </summary>
        private const string dSQL_CDelete = "DELETE FROM Contact WHERE id = $id;";
        private const string dSQL_CUpdate = "UPDATE Contact SET name = '$name', mobile = '$mobile', telephone = '$telephone', fax = '$fax', email = '$email', im = '$im', other = '$other', comment = '$comment' WHERE id = $id;";
        //Group SQLs
        private const string dSQL_GLoad = "SELECT id, name, useraccount, subscribekeyword, greetingmessage, unsubscribekeyword, byemessage, allowsubscription FROM ContactGroup;";
        private const string dSQL_GCreate = "INSERT INTO ContactGroup (name, useraccount, subscribekeyword, greetingmessage, unsubscribekeyword, byemessage, allowsubscription) VALUES ('$name', '$useraccount', '$subscribekeyword', '$greetingmessage', '$unsubscribekeyword', '$byemessage', '$allowsubscription');;SELECT scope_identity();";
        private const string dSQL_GDelete = "DELETE FROM ContactGroup WHERE id = $id;";
        private const string dSQL_GUpdate = "UPDATE ContactGroup SET name = '$name', useraccount = '$useraccount', subscribekeyword = '$subscribekeyword', greetingmessage = '$greetingmessage', unsubscribekeyword = '$unsubscribekeyword', byemessage = '$byemessage', allowsubscription = '$allowsubscription' WHERE id = $id;";
        
        //Membership SQLs
        private const string dSQL_MLoad = "SELECT groupId, contactId FROM Membership;";
        /// <summary>
        /// Only $groupId and $contactId appear here; they are filled by the three-argument
        /// PrepareSql.
        /// </summary>
        private const string dSQL_MAdd = "INSERT INTO Membership (groupId, contactId) VALUES ($groupId, $contactId);";
        private const string dSQL_MRemove = "DELETE FROM Membership WHERE groupId = $groupId AND contactId = $contactId;";

        //Contact SQL
        private string pDateFormatString = "yyyy-MM-dd HH:mm:ss";

        //Contact SQLs
        private string pSQL_CLoad = "SELECT id, name, mobile, telephone, fax, email, im, other, comment, createTime FROM Contact;";
        /// <summary>
        /// The p-prefixed fields are the templates actually executed. OnConfigure overwrites each
        /// one with the configured text, or with the matching d-prefixed constant when the setting
        /// is missing.
        /// </summary>
        private string pSQL_CCreate = "INSERT INTO Contact (name, mobile, telephone, fax, email, im, other, comment, createTime) VALUES ('$name', '$mobile', '$telephone', '$fax', '$email', '$im', '$other', '$comment', '$createTime');SELECT scope_identity();";
        private string pSQL_CDelete = "DELETE FROM Contact WHERE id = $id;";
        private string pSQL_CUpdate = "UPDATE Contact SET name = '$name', mobile = '$mobile', telephone = '$telephone', fax = '$fax', email = '$email', im = '$im', other = '$other', comment = '$comment' WHERE id = $id;";
        //Group SQLs
        private string pSQL_GLoad = "SELECT id, name, useraccount, subscribekeyword, greetingmessage, unsubscribekeyword, byemessage, allowsubscription FROM ContactGroup;";
        private string pSQL_GCreate = "INSERT INTO ContactGroup (name, useraccount, subscribekeyword, greetingmessage, unsubscribekeyword, byemessage, allowsubscription) VALUES ('$name', '$useraccount', '$subscribekeyword', '$greetingmessage', '$unsubscribekeyword', '$byemessage', '$allowsubscription');;SELECT scope_identity();";
        private string pSQL_GDelete = "DELETE FROM ContactGroup WHERE id = $id;";
        private string pSQL_GUpdate = "UPDATE ContactGroup SET name = '$name', useraccount = '$useraccount', subscribekeyword = '$subscribekeyword', greetingmessage = '$greetingmessage', unsubscribekeyword = '$unsubscribekeyword', byemessage = '$byemessage', allowsubscription = '$allowsubscription' WHERE id = $id;";

        //Membership SQLs
        private string pSQL_MLoad = "SELECT groupId, contactId FROM Membership;";
        private string pSQL_MAdd = "INSERT INTO Membership (groupId, contactId) VALUES ($groupId, $contactId);";
        private string pSQL_MRemove = "DELETE FROM Membership WHERE groupId = $groupId AND contactId = $contactId;";

        /// <summary>
        /// Shared by the reconnect and refresh schedules. Only one of ReconnectTimerTick or
        /// TimerTick should be attached at a time, which UnsubscribeTimerEvents makes sure of
        /// before each switch.
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Stays null until ConnectToDatabase first runs. After that the same instance is reused
        /// for every reconnect attempt.
        /// </summary>
        private ozSQL db;
        

        public Main()
        {
            AddressbookName = "SQL Addressbook";
        }

        public override void OnShutdown()
        {
            // Stops further reconnect or refresh ticks; the database connection itself is left as
            // is.
            if (timer != null)
                timer.Enabled = false;
        }

        public override System.Windows.Forms.Form OnGetConfigformControl()
        {
            if (configForm == null)
            {
                configForm = new ConfigForm();
            }
            return configForm;
        }

        public override string OnGetConfigFormControlName()
        {
            return "zennoZa.ConfigForm";
        }

        /// <summary>
        /// Each value is read with a fallback to its default. The connection type and string only
        /// matter for a db built after this call, because ConnectToDatabase builds db once and
        /// keeps it.
        /// </summary>
        public override void OnConfigure(ozHashtable settings)
        {
            OzValueProperties checkResult;
            //DSN connection type
            checkResult = OzValueValidator.CheckValue(LogWriter, "ConnectionType", settings, ozDatabase.ozSQL.availableTypes(), "OleDb", false, false, false, OzValueValidator.ValueCheckGeneral, false, null);
            // The type is checked against ozSQL.availableTypes(), and "OleDb" is used when it is
            // absent.
            this.pConnectionType = checkResult.GetStringParamValue;

            //DSN connection string
            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "ConnectionString", settings, dConnectionString, null);
            this.pConnectionString = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "DateFormatString", settings, dDateFormatString, null);
            this.pDateFormatString = checkResult.GetStringParamValue;

            //contact queries
            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLCLoad", settings, dSQL_CLoad, null);
            this.pSQL_CLoad = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLCCreate", settings, dSQL_CCreate, null);
            this.pSQL_CCreate = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLCDelete", settings, dSQL_CDelete, null);
            this.pSQL_CDelete = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLCUpdate", settings, dSQL_CUpdate, null);
            this.pSQL_CUpdate = checkResult.GetStringParamValue;

            //group queries
            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLGLoad", settings, dSQL_GLoad, null);
            this.pSQL_GLoad = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLGCreate", settings, dSQL_GCreate, null);
            this.pSQL_GCreate = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLGDelete", settings, dSQL_GDelete, null);
            this.pSQL_GDelete = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLGUpdate", settings, dSQL_GUpdate, null);
            this.pSQL_GUpdate = checkResult.GetStringParamValue;

            //membership queries
            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLMLoad", settings, dSQL_MLoad, null);
            this.pSQL_MLoad = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLMAdd", settings, dSQL_MAdd, null);
            this.pSQL_MAdd = checkResult.GetStringParamValue;

            checkResult = OzValueValidator.CheckValueOptDef(LogWriter, "SQLMRemove", settings, dSQL_MRemove, null);
            this.pSQL_MRemove = checkResult.GetStringParamValue;
        }

        /// <summary>
        /// Returns csConnected at once, while the real connection and the first Load run on a
        /// separate thread. Contacts and Groups therefore stay empty until that thread finishes,
        /// and the result says nothing about whether the database is reachable.
        /// </summary>
        public override ConnState OnConnect()
        {
            Thread toConnect = new Thread(new ThreadStart(ConnectToDatabase));
            toConnect.Start();
            return ConnState.csConnected;
        }

        /// <summary>
        /// Runs on the thread started by OnConnect and again on each reconnect tick. On success it
        /// loads all data and switches the timer to refreshes; on failure it switches the timer to
        /// reconnect attempts.
        /// </summary>
        private void ConnectToDatabase()
        {
            if (db == null)
                db = new ozSQL(ozDatabase.ozSQL.getConnectionType(pConnectionType), pConnectionString,null,new object());

            // Both handlers are detached before one is attached again, so repeated reconnect
            // attempts never leave the timer with two or more handlers firing together.
            UnsubscribeTimerEvents();
            if (db.connect())
            {
                Load();
                // ScheduleUpdate takes minutes: 1.0 becomes 1.0 × 1000 × 60 = 60000 ms.
                ScheduleUpdate(1.0); //update every minute by default
                return;
            }
            ScheduleReconnect();
        }

        private void UnsubscribeTimerEvents()
        {
            if (timer != null)
            {
                // Removing a new delegate instance works because delegates compare equal when they
                // have the same target and method.
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(ReconnectTimerTick);
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(TimerTick);
            }
        }

        private void ScheduleReconnect()
        {
            if (timer != null)
            {
                // The timer is stopped before the interval and handler change, so no tick runs
                // with a half-changed setup.
                timer.Enabled = false;
                // 20000 ms. AutoReset is left at its default of true, so attempts repeat until
                // ConnectToDatabase succeeds and swaps in the refresh handler.
                timer.Interval = 20000.0; //reconnect every 20 seconds
                timer.Elapsed += new System.Timers.ElapsedEventHandler(ReconnectTimerTick);
                timer.Start();
            }
        }

        /// <summary>
        /// Each tick calls ConnectToDatabase, which first detaches this handler again. A second
        /// tick therefore never finds two handlers attached.
        /// </summary>
        private void ReconnectTimerTick(object sender, EventArgs args)
        {
            ConnectToDatabase();
        }

        private void ScheduleUpdate(double updateInterval)
        {
            if (timer != null)
            {
                timer.Enabled = false;
                // Converts minutes to milliseconds: 1.0 gives 60000 and 0.5 gives 30000.
                timer.Interval = updateInterval * 1000.0 * 60;
                timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerTick);
                timer.Start();
            }
        }

        /// <summary>
        /// The timer is stopped while Update runs so a slow refresh cannot overlap the next tick.
        /// Restarting it afterwards makes the next refresh come a full interval after this one
        /// ends.
        /// </summary>
        private void TimerTick(object sender, EventArgs eArgs)
        {
            timer.Stop();
            try
            {
                Update();
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: Update failed. " + e.Message);
            }
            timer.Start();
        }
        /**
         * Contact methods
         */
        public override ContactResult CreateContact(ozContact contact)
        {
            try
            {
                // A contact without an id gets a GUID, so Contains and Find have a key before the
                // insert. The id is later replaced by the database id when the insert returns one.
                if(string.IsNullOrEmpty(contact.Id)) contact.Id = Guid.NewGuid().ToString();
                // Separator used to break a create template into single statements.
                string[] queryMultiples = new string[] { ";" };
                //create contact
                if (!Contacts.Contains(contact))
                {
                    ArrayList results = new ArrayList();
                    // For connection types other than sqlserver, each ';'-separated statement runs
                    // on its own, and results keeps only the last one's rows. With the default
                    // template that is the SELECT scope_identity() row. Splitting happens before
                    // PrepareSql, so a ';' inside a contact value never splits a statement.
                    if (pConnectionType.ToLowerInvariant() != "sqlserver")
                    {
                        foreach (string queryPart in pSQL_CCreate.Split(queryMultiples, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string sql = PrepareSql(queryPart, contact);
                            results = ExecuteCommand(sql);
                        }
                    }
                    else
                    {
                        // The sqlserver type receives the whole batch in one call.
                        string sql = PrepareSql(pSQL_CCreate, contact);
                        results = ExecuteCommand(sql);
                    }

                    try
                    {
                        // The first column of the first row becomes the id. If there are no rows,
                        // the cast or index throws and is ignored here, and the GUID or given id
                        // stays.
                        contact.Id = ((string[])results[0])[0];
                    }
                    catch
                    { }

                    // The contact enters Contacts only after the insert was attempted. A contact
                    // already in Contacts is refused by the else branch with cr_GENERAL_ERROR.
                    Contacts.Add(contact);
                }
                else return ContactResult.cr_GENERAL_ERROR;

            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: createContact. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Contact has been created: " + contact.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Deletes the contact row, removes the contact from Contacts, and then deletes its
        /// membership rows and entries in every group that lists it. ExecuteCommand logs a failed
        /// statement and returns an empty list without throwing, so the in-memory removals happen
        /// either way.
        /// </summary>
        public override ContactResult DeleteContact(ozContact contact)
        {
            try
            {
                //delete contact
                string sql = PrepareSql(pSQL_CDelete, contact);
                ExecuteCommand(sql);
                Contacts.Remove(contact);

                //remove the contact from groups
                foreach (ozContactGroup group in Groups)
                {
                    // Only groups that hold the contact get a membership delete, which keeps one
                    // statement per real membership.
                    if (group.Contacts.Contains(contact))
                    {
                        //remove from the db
                        sql = PrepareSql(pSQL_MRemove, group, contact);
                        ExecuteCommand(sql);

                        //remove from the member list
                        group.Contacts.Remove(contact);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: deleteContact. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Contact has been deleted: " + contact.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Saves newContact's values into the row that oldContact identifies, then copies them onto
        /// the cached instance.
        /// </summary>
        public override ContactResult UpdateContact(ozContact oldContact, ozContact newContact)
        {
            try
            {
                // $id is replaced with oldContact.Id before PrepareSql runs, so the WHERE clause
                // targets the stored row even when newContact has another id. PrepareSql then
                // finds no $id left to fill.
                string sql = PrepareSql(ReplaceId(pSQL_CUpdate, "$id", oldContact.Id), newContact);
                ExecuteCommand(sql);

                // The instance held in Contacts is changed, not the argument. If Find returns
                // null, the property writes throw and the method reports an error although the row
                // was already updated.
                ozContact contactRef = Find(oldContact);
                contactRef.Name = newContact.Name;
                contactRef.Mobile = newContact.Mobile;
                contactRef.Telephone = newContact.Telephone;
                contactRef.Fax = newContact.Fax;
                contactRef.Email = newContact.Email;
                contactRef.Im = newContact.Im;
                contactRef.Other = newContact.Other;
                contactRef.Comment = newContact.Comment;
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: updateContact. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Contact has been modified: " + oldContact.Name);
            return ContactResult.cr_SUCCESS;
        }

        /**
          * Group methods
          */

        public override ContactResult CreateGroup(ozContactGroup group)
        {
            // Works like CreateContact, except that no GUID is assigned and a group already in
            // Groups is skipped while still reporting success.
            try
            {
                string[] queryMultiples = new string[] { ";" };
                //create group
                if (!Groups.Contains(group))
                {
                    ArrayList results = new ArrayList();
                    if (pConnectionType.ToLowerInvariant() != "sqlserver")
                    {
                        foreach (string queryPart in pSQL_GCreate.Split(queryMultiples, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string sql = PrepareSql(queryPart, group);
                            results = ExecuteCommand(sql);
                        }
                    }
                    else
                    {
                        string sql = PrepareSql(pSQL_GCreate, group);
                        results = ExecuteCommand(sql);
                    }

                    try
                    {
                        // The returned identity becomes the group id; with no result row the
                        // existing id stays.
                        group.Id = ((string[])results[0])[0];
                    }
                    catch
                    { }

                    Groups.Add(group);
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: createGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Group has been created: " + group.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Membership rows are removed before the group row itself is deleted.
        /// </summary>
        public override ContactResult DeleteGroup(ozContactGroup group)
        {
            try
            {
                string sql;
                //remove all connections with contacts
                ozContactGroup groupRef = FindGroup(group);
                foreach (ozContact contact in groupRef.Contacts)
                {
                    sql = PrepareSql(pSQL_MRemove, group, contact);
                    ExecuteCommand(sql);

                    RemoveFromGroup(groupRef, contact);
                }

                //delete group
                sql = PrepareSql(pSQL_GDelete, group);
                // The group row is deleted, and then the instance found by FindGroup is removed
                // from Groups.
                ExecuteCommand(sql);
                Groups.Remove(groupRef);
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: deleteGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Group has been deleted: " + group.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Writes newGroup's values to the row identified by oldGroup.Id, then copies them onto the
        /// oldGroup object that was passed in, not onto a looked-up reference.
        /// </summary>
        public override ContactResult UpdateGroup(ozContactGroup oldGroup, ozContactGroup newGroup)
        {
            try
            {
                // Same ordering as UpdateContact: the old id is bound first, and the remaining
                // placeholders take newGroup's values.
                string sql = PrepareSql(ReplaceId(pSQL_GUpdate, "$id", oldGroup.Id), newGroup);
                ExecuteCommand(sql);

                oldGroup.Name = newGroup.Name;
                oldGroup.Allowsubscription = newGroup.Allowsubscription;
                oldGroup.Subscribekeyword = newGroup.Subscribekeyword;
                oldGroup.Greetingmessage = newGroup.Greetingmessage;
                oldGroup.Unsubscribekeyword = newGroup.Unsubscribekeyword;
                oldGroup.Byemessage = newGroup.Byemessage;
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: updateGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", "Group has been modified: " + oldGroup.Name);
            return ContactResult.cr_SUCCESS;
        }

        /**
           * Membership  methods
           */
        private ContactResult LoadToGroup(ozContactGroup group, ozContact contact)
        {
            if (group == null || contact == null)
                return ContactResult.cr_GENERAL_ERROR;

            if (!Contacts.Contains(contact) || !Groups.Contains(group))
                return ContactResult.cr_GENERAL_ERROR;

            try
            {
                ozContactGroup groupReference = FindGroup(group);
                if (groupReference.Contacts.Contains(contact))
                    return ContactResult.cr_GENERAL_ERROR;

                groupReference.Contacts.Add(contact);
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: addToGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// An unknown contact is created first, which inserts it and may give it a database id, so
        /// the membership insert below uses that id. The result of CreateContact is ignored.
        /// </summary>
        public override ContactResult AddToGroup(ozContactGroup group, ozContact contact)
        {
            try
            {
                if (!Contacts.Contains(contact))
                {
                    CreateContact(contact);
                }

                ozContactGroup groupRef = FindGroup(group);
                // The membership row is inserted only when the contact is not already listed in
                // the group, so calling this twice does not write a second row.
                if (!groupRef.Contacts.Contains(contact))
                {
                    //add to the db
                    string sql = PrepareSql(pSQL_MAdd, group, contact);
                    ExecuteCommand(sql);

                    //add to the member list
                    groupRef.Contacts.Add(contact);
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: addToGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", contact.Name + " has ben added to " + group.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Deletes the membership row and removes the contact from the group object that was passed
        /// in. No existence check is made first.
        /// </summary>
        public override ContactResult RemoveFromGroup(ozContactGroup group, ozContact contact)
        {
            try
            {
                //remove from the db
                string sql = PrepareSql(pSQL_MRemove, group, contact);
                ExecuteCommand(sql);

                //remove from the member list
                group.Contacts.Remove(contact);
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: removeFromGroup. " + e.Message);
                return ContactResult.cr_GENERAL_ERROR;
            }

            LogWriter.Log("Addressbook - ", contact.Name + " has ben removed from " + group.Name);
            return ContactResult.cr_SUCCESS;
        }

        /// <summary>
        /// Periodic merge from the database. Unlike Load it never clears the lists: known contacts
        /// and groups get their fields refreshed and new ones are added. Each row has its own try,
        /// so a bad row, for example an unparseable createTime, is skipped silently.
        /// </summary>
        private void Update()
        {
            try
            {
                if (db.connected)
                {

                    ArrayList records = ExecuteCommand(pSQL_CLoad);
                    //load contacts from the db
                    foreach (string[] row in records)
                    {

                        try
                        {
                            // Columns follow the order of the default load template, and row[9] is
                            // parsed with DateTime.Parse using the current culture.
                            ozContact contact = new ozContact(row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], DateTime.Parse(row[9]));

                            //check for modification in property values

                            if (Contacts.Contains(contact))
                            {
                                // The cached instance is looked up by id so that objects already
                                // held by the host are changed in place.
                                ozContact contactRef = Find(contact.Id);
                                contactRef.Name = contact.Name;
                                contactRef.Mobile = contact.Mobile;
                                contactRef.Telephone = contact.Telephone;
                                contactRef.Fax = contact.Fax;
                                contactRef.Email = contact.Email;
                                contactRef.Im = contact.Im;
                                contactRef.Other = contact.Other;
                                contactRef.Comment = contact.Comment;
                            }
                            else
                            {
                                Contacts.Add(contact);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    //load groups from the db
                    records = ExecuteCommand(pSQL_GLoad);
                    foreach (string[] row in records)
                    {
                        try
                        {
                            // The allowsubscription column can hold "True"/"False" or an integer;
                            // StrToBool accepts both.
                            bool allowSubscrb = StrToBool(row[7].Trim());
                            ozContactGroup group = new ozContactGroup(row[0], row[1], row[2], row[3], row[4], row[5], row[6], allowSubscrb);

                            //check for modification in property values
                            if (Groups.Contains(group))
                            {
                                ozContactGroup groupRef = FindGroup(group.Id);
                                // Skips a group that Contains reported but that FindGroup cannot
                                // return by id.
                                if (groupRef == null) continue;
                                groupRef.Name = group.Name;
                                groupRef.Allowsubscription = group.Allowsubscription;
                                groupRef.Subscribekeyword = group.Subscribekeyword;
                                groupRef.Greetingmessage = group.Greetingmessage;
                                groupRef.Unsubscribekeyword = group.Unsubscribekeyword;
                                groupRef.Byemessage = group.Byemessage;
                            }
                            else
                            {
                                Groups.Add(group);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    //load memberships from the db
                    records = ExecuteCommand(pSQL_MLoad);
                    foreach (string[] row in records)
                    {
                        // Each membership row is groupId then contactId. Both must already be
                        // loaded, which is why memberships come after contacts and groups.
                        try { LoadToGroup(FindGroup(row[0]), Find(row[1])); }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Full reload that replaces both lists with the database contents. One try surrounds all
        /// three loops, so the first bad row ends the load and leaves the lists partly filled.
        /// Contacts and groups load before memberships because LoadToGroup needs both present.
        /// </summary>
        private void Load()
        {
            try
            {
                // Without a connection the lists are left untouched rather than cleared.
                if (db.connected)//check database connection
                {
                    //clear data for the new load
                    Groups.Clear();
                    Contacts.Clear();

                    try
                    {
                        ArrayList records = ExecuteCommand(pSQL_CLoad);
                        //load contacts from the db
                        foreach (string[] row in records)
                        {
                            ozContact contact = new ozContact(row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], DateTime.Parse(row[9]));
                            Contacts.Add(contact);
                        }

                        //load groups from the db
                        records = ExecuteCommand(pSQL_GLoad);
                        foreach (string[] row in records)
                        {
                            bool allowSubscrb = StrToBool(row[7].Trim());
                            ozContactGroup group = new ozContactGroup(row[0], row[1], row[2], row[3], row[4], row[5], row[6], allowSubscrb);
                            Groups.Add(group);
                        }

                        //load memberships(connections) from the db
                        records = ExecuteCommand(pSQL_MLoad);
                        foreach (string[] row in records)
                        {
                            LoadToGroup(FindGroup(row[0]), Find(row[1]));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: load. " + e.Message);
            }
        }

        /// <summary>
        /// bool.TryParse handles "true" or "False" in any case. Otherwise an integer string is
        /// non-zero for true: "1" gives true, "0" gives false, "-2" gives true. Any other text,
        /// such as "yes", gives false.
        /// </summary>
        private static bool StrToBool(string boolString)
        {
            bool retval = false;
            try
            {
                int temp;
                // A failed bool.TryParse sets retval to false, so that is the result whenever the
                // integer parse also fails.
                if (!bool.TryParse(boolString, out retval) && Int32.TryParse(boolString, out temp))
                {
                    retval = Convert.ToBoolean(temp);
                }
            }
            catch (Exception) { }
            return retval;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal: O'Brien becomes
        /// O''Brien. Null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Ids that parse as a plain decimal, such as "42" or "-3.5", are written bare. Anything
        /// else, such as a GUID, is escaped and wrapped in single quotes. Whitespace and thousands
        /// separators are not allowed styles, so " 42" or "1,000" end up quoted.
        /// </summary>
        private static string IdLiteral(string id)
        {
            decimal number;
            if (decimal.TryParse(id, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                return id;
            return "'" + EscapeSql(id) + "'";
        }

        /// <summary>
        /// Replaces every occurrence of placeholder with id, deciding per occurrence whether it
        /// sits inside a quoted literal. Example with id "abc": "id = $id" becomes "id = 'abc'",
        /// while "'$id'" becomes "'abc'". With id "42" they become "id = 42" and "'42'".
        /// </summary>
        private static string ReplaceId(string sql, string placeholder, string id)
        {
            // A null id removes the placeholder, because string.Replace with a null replacement
            // deletes the matches.
            if (id == null) return sql.Replace(placeholder, null);
            StringBuilder sb = new StringBuilder();
            int pos = 0, quotes = 0, index;
            while ((index = sql.IndexOf(placeholder, pos, StringComparison.Ordinal)) >= 0)
            {
                // Quotes are counted from the start of the template across all occurrences, since
                // the counter is never reset. An odd count before an occurrence means it lies
                // inside an open literal.
                for (int i = pos; i < index; i++)
                    if (sql[i] == '\'') quotes++;
                sb.Append(sql, pos, index - pos);
                // Inside quotes only escaping is needed, because the template already supplies the
                // surrounding quotes.
                sb.Append(quotes % 2 == 1 ? EscapeSql(id) : IdLiteral(id));
                pos = index + placeholder.Length;
            }
            sb.Append(sql, pos, sql.Length - pos);
            return sb.ToString();
        }

        /// <summary>
        /// Fills a contact or group template. Control characters and whitespace runs in the
        /// template are first made single spaces, before any values go in, so line breaks inside
        /// values survive. Id placeholders go through ReplaceId and all others through plain
        /// Replace with escaped values.
        /// </summary>
        private string PrepareSql(string sql, ozItem item)
        {
            string preparred = sql;
            // replace all control characters and collapse whitespace
            try
            {
                // Runs before the whitespace collapse, so a tab or newline in the template first
                // becomes a space and is then merged with its neighbours.
                preparred = Regex.Replace(preparred, @"[\x00-\x1f]", " ");
                preparred = Regex.Replace(preparred, @"\s+", " ");
            }
            catch { }
            try
            {
                ozContact contact = item as ozContact;
                if (contact != null)
                {
                    // $id and $contactId are both bound to the contact id. They are replaced
                    // before the text placeholders, so the value of a field can never be read as
                    // an id placeholder.
                    preparred = ReplaceId(ReplaceId(preparred, "$id", contact.Id), "$contactId", contact.Id)
                        .Replace("$name", EscapeSql(contact.Name))
                        .Replace("$mobile", EscapeSql(contact.MobileStr))
                        .Replace("$telephone", EscapeSql(contact.TelephoneStr))
                        .Replace("$fax", EscapeSql(contact.FaxStr))
                        .Replace("$email", EscapeSql(contact.EmailStr))
                        .Replace("$im", EscapeSql(contact.ImStr))
                        .Replace("$other", EscapeSql(contact.OtherStr))
                        .Replace("$comment", EscapeSql(contact.Comment))
                        .Replace("$createTime", contact.CreateTime.ToString(pDateFormatString));
                }

                ozContactGroup group = item as ozContactGroup;
                if (group != null)
                {
                    // Allowsubscription is written as bool.ToString(), "True" or "False", which
                    // StrToBool reads back on load.
                    preparred = ReplaceId(ReplaceId(preparred, "$id", group.Id), "$groupId", group.Id)
                        .Replace("$name", EscapeSql(group.Name))
                        .Replace("$useraccount", EscapeSql(group.Useraccount))
                        .Replace("$subscribekeyword", EscapeSql(group.Subscribekeyword))
                        .Replace("$greetingmessage", EscapeSql(group.Greetingmessage))
                        .Replace("$unsubscribekeyword", EscapeSql(group.Unsubscribekeyword))
                        .Replace("$byemessage", EscapeSql(group.Byemessage))
                        .Replace("$allowsubscription", group.Allowsubscription.ToString());
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("Addressbook - ", "Error: prepareSql. " + e.Message);
            }

            // Even after a logged error the partly filled text is returned and executed by the
            // caller.
            return preparred;
        }

        /// <summary>
        /// Builds membership statements, binding only the two id placeholders. The contact id is
        /// bound first, then the group id.
        /// </summary>
        private static string PrepareSql(string sql, ozContactGroup group, ozContact contact)
        {
            return ReplaceId(ReplaceId(sql, "$contactId", contact.Id), "$groupId", group.Id);
        }

        /// <summary>
        /// Runs one statement through db.mExec. Each returned row is a string[], which callers
        /// cast. On failure it logs the statement and error text, asks db to reconnect, and returns
        /// an empty list, so callers that index results[0] fall into their own catch blocks.
        /// </summary>
        private ArrayList ExecuteCommand(String sqlCommand)
        {
            ArrayList result = new ArrayList();
            ArrayList returned = null; string errStr = null;
            if (!db.mExec(sqlCommand, out returned, out errStr))
            {
                LogWriter.Log("Addressbook - ", "ERROR: Cannot execute SQL query " + sqlCommand + ". " + errStr);
                db.reconnect();
                return result;
            }
            // The row count is logged for SELECT statements and for any statement that returned
            // rows, such as an insert followed by SELECT scope_identity().
            if (sqlCommand.ToUpper().StartsWith("SELECT") || returned.Count > 0)
            {
                LogWriter.Log("Addressbook - ", "INFO: SQL query: " + sqlCommand + ". " + returned.Count + " row(s) in result set.");
            }
            else
            {
                LogWriter.Log("Addressbook - ", "INFO: SQL query: " + sqlCommand + ".");
            }

            return returned;
        }
    }
}

/*
 * Builds SQL Server scripts as plain strings for setting up, clearing and filling the tables that
 * OzDb reads and writes. Nothing here touches a connection, so callers run the returned lists
 * themselves, for example through OzDb.BatchUpdate.
 */
using System;
using System.Collections.Generic;

namespace fenriBex
{
    public static class OzDBScripts
    {
        public static List<string> InsertTestMessages()
        {
            return InsertTestMessages(1000);
        }

        /// <summary>
        /// Returns cnt separate INSERT statements. Each puts a GUID in the text so rows differ, and
        /// sets stat 1 so ReadMessagesForSending picks the rows up. A cnt of 0 or less gives an
        /// empty list.
        /// </summary>
        public static List<string> InsertTestMessages(int cnt)
           
        {
            List<string> lst = new List<string>();
            
            for (int i = 0; i < cnt; i++)
            {
                string sp = "INSERT INTO ozekimessageout (sender,receiver,msg,stat) VALUES ('1111111','222222','Test message "
                    + System.Guid.NewGuid().ToString()
                    + "','1')";
                lst.Add(sp);
            }
            return lst;
        }

        /// <summary>
        /// Quotes are doubled inside the string literal and closing brackets are doubled inside the
        /// bracketed name, so a name such as a]b becomes [a]]b]. A null name is treated as empty.
        /// </summary>
        public static string Droptable(string tablename)
        {
            string name = tablename ?? "";
            return "IF EXISTS(SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '" + name.Replace("'", "''") + "') drop table [" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Drops the inbound, outbound and reference tables, each only if it exists, so the list
        /// can run against a partly built database.
        /// </summary>
        public static List<string> ClearDB()
        {
            List<string> lst = new List<string>();
            lst.Add(OzDBScripts.Droptable("ozekimessagein"));
            lst.Add(OzDBScripts.Droptable("ozekimessageout"));
            lst.Add(OzDBScripts.Droptable("msgreferences"));
            return lst;
        }

        /// <summary>
        /// Creates the three tables with the columns OzDb uses. The outbound table is polled by
        /// stat; msgreferences is keyed by message id, so a given id can be stored only once; the
        /// inbound table keeps times as text in the format StoreIncoming writes. CREATE TABLE fails
        /// when the table exists, so an existing database needs ClearDB first.
        /// </summary>
        public static List<string> DefineDB()
        {
            List<string> lst = new List<string>();

            string tablescript = @"CREATE TABLE ozekimessageout (
                 id int IDENTITY (1,1),
                 sender varchar(30),
                 receiver varchar(30),
                 msg varchar(160),
                 msgtype varchar(30),
                 stat int
                );
                ";
            lst.Add(tablescript);
            lst.Add("CREATE INDEX idindex ON ozekimessageout (id)");

            tablescript = @"CREATE TABLE msgreferences (
             id int primary key,
             reference char(200),
             senttime datetime,
             errormessage varchar(2048)
            )";
            lst.Add(tablescript);
            lst.Add("CREATE INDEX refindex ON msgreferences (id)");

            tablescript = @"CREATE TABLE ozekimessagein (
             id int IDENTITY (1,1),
             sender varchar(30),
             receiver varchar(30),
             msg varchar(160),
             senttime varchar(100),
             receivedtime varchar(100),
             msgtype varchar(30)
            );
            ";
            lst.Add(tablescript);

            return lst;
        }
    }
}

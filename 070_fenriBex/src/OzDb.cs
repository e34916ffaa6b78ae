/*
 * Wraps one SQL Server connection and turns the engine's message lists into SQL. Reads return
 * OzApplicationSMS objects whose Tag holds the row id. The update builders return lists of
 * statements that take effect only when passed to BatchUpdate, which runs them in one transaction.
 * A read or batch failure sets Connected to false, which is the signal the send engine uses to
 * leave its inner loop and reconnect. The stat column follows one cycle: 1 ready to send, 2 picked
 * up, 3 sent, 4 failed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using ozApplicationAPI;

namespace fenriBex
{
    public class OzDb
    {
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Records whether the last connect succeeded and no later command failed. It is not
        /// refreshed from the connection's own state.
        /// </summary>
        public bool Connected = false;

        /// <summary>
        /// Must be set before use, since every log line and BatchUpdate's CanLogComm check go
        /// through it.
        /// </summary>
        public ozApplicationAPI.IApplication Smsserver = null;
        public string ConnectionString = "Server=.\\SQLEXPRESS;User ID=ozekiuser;password=ozekipass;Database=ozeki;Persist Security Info=True";

        /// <summary>
        /// Opens a new connection from ConnectionString on each call, replacing the previous
        /// object. On failure the error is logged and false is returned instead of throwing.
        /// </summary>
        public bool ConnectToDatabase()
        {
            try
            {
                sqlConn = new SqlConnection(ConnectionString);
                sqlConn.Open();
                Connected = true;
            }
            catch (Exception e)
            {
                Log("Cannot connect to database server. Error message: " + e.Message);
                Connected = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Errors from Close are ignored, so disconnecting always ends with Connected false.
        /// </summary>
        public void DisconnectFromDatabase()
        {
            if (Connected)
            {
                try
                {
                    sqlConn.Close();
                }
                catch (Exception)
                {
                }
                Log("Disconnected from the database");
            }
            Connected = false;
        }

        /// <summary>
        /// Selects up to count rows with stat 1, for example "Select top 5000 ..." for a count of
        /// 5000. It maps id, sender, receiver, text and type onto new SMS objects, with the id as a
        /// string in Tag. On an error it logs, marks the connection lost and returns whatever rows
        /// were read before the error, possibly none.
        /// </summary>
        public List<OzApplicationSMS> ReadMessagesForSending(int count)
        {
            string sql = "Select top "+count.ToString()+ " id,sender,receiver,msg,msgtype,stat from ozekimessageout where stat=1";
            List<OzApplicationSMS> lst = new List<OzApplicationSMS>();

            try
            {
                SqlCommand sel = new SqlCommand(sql, sqlConn);
                SqlDataReader dr = sel.ExecuteReader();
                
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        string id = Convert.ToString(dr[0]);
                        string sender = Convert.ToString(dr[1]);
                        string receiver = Convert.ToString(dr[2]);
                        string msg = Convert.ToString(dr[3]);
                        string type = Convert.ToString(dr[4]);

                        OzApplicationSMS sms = new OzApplicationSMS();
                        sms.Tag = id;
                        sms.Sender = sender;
                        sms.Receiver = receiver;
                        sms.MessageData = msg;
                        sms.MessageType = type;

                        lst.Add(sms);
                    }
                }

                dr.Close();
                sel.Dispose();
            }
            catch (Exception ex)
            {
                Log("Cannot read messages from database. Error message: " + ex.Message);
                Connected = false;
            }

            return lst;
        }

        /// <summary>
        /// Builds stat=3 updates for submitted messages and stat=4 updates for rejected ones,
        /// identifying rows by the Tag id. Each UPDATE holds at most 1001 ids: on the 1001st id the
        /// statement is closed and a new one started. A closing statement is added only if it got
        /// at least one id, so 1001 messages yield one statement and 1002 yield two. With
        /// writeReferences, each message also gets its own insert into msgreferences in the same
        /// list.
        /// </summary>
        public List<string> UpdateMessageSubmitResult(List<OzApplicationSMS> submitted, List<OzApplicationSMS> rejected,bool writeReferences)
        {
            List<string> lst = new List<string>();

            StringBuilder sb = new StringBuilder();
            int counter = 1;

            if (submitted.Count > 0)
            {
                sb.Append("update ozekimessageout set stat=3 where id in (");
                
              foreach (OzApplicationSMS sms in submitted)
                {
                    if (counter > 1) sb.Append(",");
                    sb.Append(sms.Tag);
                    if (counter++ > 1000)
                    {
                        sb.Append(")");
                        lst.Add(sb.ToString());
                        sb.Length = 0;

                        sb.Append("update ozekimessageout set stat=3 where id in (");
                        counter = 1;
                    }

                    if (writeReferences)
                    {
                        lst.Add("insert into msgreferences (id,reference,senttime,errormessage) values ('" + Escape(sms.Tag) + "','" + Escape(sms.CallbackId) + "','" + sms.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + Escape(sms.ErrorMessage) + "')");
                    }
                }


               sb.Append(")");
                if(counter > 1) lst.Add(sb.ToString());
            }

            // The counter is reset and the builder cleared, so the rejected statements start fresh
            // whether or not submitted ones were built.
            counter = 1;
            if (rejected.Count > 0)
            {
                sb.Length = 0;
                sb.Append("update ozekimessageout set stat=4 where id in (");

                foreach (OzApplicationSMS sms in rejected)
                {
                    if (counter > 1) sb.Append(",");
                    sb.Append(sms.Tag);
                    if (counter++ > 1000)
                    {
                        sb.Append(")");
                        lst.Add(sb.ToString());
                        sb.Length = 0;

                        sb.Append("update ozekimessageout set stat=4 where id in (");
                        counter = 1;
                    }

                    if (writeReferences)
                    {
                        lst.Add("insert into msgreferences (id,reference,senttime,errormessage) values ('" + Escape(sms.Tag) + "','" + Escape(sms.CallbackId) + "','" + sms.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + Escape(sms.ErrorMessage) + "')");
                    }
                }

                sb.Append(")");
                if (counter > 1) lst.Add(sb.ToString());
            }

            return lst;
        }

        /// <summary>
        /// Builds a single stat=2 update listing every id, with no size limit. Work calls it only
        /// after a non-empty read, so the id list is never empty there.
        /// </summary>
        public List<string> UpdateMessageAccepted(List<OzApplicationSMS> msgs)
        {
            List<string> lst = new List<string>();

            StringBuilder sb = new StringBuilder();
            sb.Append("update ozekimessageout set stat=2 where id in (");
            bool first = true;
            foreach (OzApplicationSMS sms in msgs)
            {
                if (!first)
                {
                    sb.Append(",");
                }
                first = false;
                sb.Append(sms.Tag);
            }
            sb.Append(")");
            lst.Add(sb.ToString());

            return lst;
        }

        public void StoreIncoming(List<OzApplicationSMS> msgs)
        {
            List<string> commands = new List<string>();
            foreach (OzApplicationSMS sms in msgs)
            {
                // Times are written as yyyy-MM-dd HH:mm:ss text into the varchar time columns.
                string sql = "INSERT INTO ozekimessagein (sender,receiver,msg,senttime,receivedtime,msgtype) VALUES ('" + Escape(sms.Sender) + "','" + Escape(sms.Receiver) + "','" + Escape(sms.MessageData) + "','" + sms.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + sms.ReceivedTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + Escape(sms.MessageType) + "')";
                commands.Add(sql);
            }

            // The list is cleared only after the batch commits, so messages are kept for a retry
            // if the insert fails.
            if (this.BatchUpdate(commands)) msgs.Clear();
        }

        /// <summary>
        /// Runs all commands on one Serializable transaction. Either every statement commits, or on
        /// the first error the transaction is rolled back, the connection marked lost and false
        /// returned. Each statement is logged first when the server's CanLogComm is set. An empty
        /// list commits an empty transaction and returns true.
        /// </summary>
        public bool BatchUpdate(List<string> commands)
        {
            SqlTransaction updateTransaction = sqlConn.BeginTransaction(System.Data.IsolationLevel.Serializable, "UpdateData");
            try
            {
         
                // Execute the commands in the same transaction.
                SqlCommand myCommand = new SqlCommand();
                myCommand.Connection = sqlConn;
                myCommand.Transaction = updateTransaction;
                foreach(var sql in commands)
                {
                    myCommand.CommandText = sql;
                    if(Smsserver.CanLogComm) Log(sql);
                    myCommand.ExecuteNonQuery();
                }
                
                updateTransaction.Commit();
            }
            catch (Exception e)
            {
                Log("Cannot execute SQL commands. Error message: " + e.Message);
                try
                {
                    updateTransaction.Rollback();
                }
                catch (Exception rollbackerror)
                {
                    Log("Cannot roll back transaction" + rollbackerror.Message);
                }

                Connected = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Doubles single quotes for use inside an SQL literal, so it's becomes it''s. A null value
        /// becomes an empty string.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private void Log(string logmessage)
        {
            Smsserver.Log(logmessage);
        }
    }
}

/*
 * Recognizes test command texts on outgoing messages and runs the matching test.
 * '_OZ_TEST_SEND_<n>' queues n generated messages, '_OZ_TEST_LOG_<n>' writes n log lines, and
 * '_OZ_TEST_RECONNECT_<n>' cycles the smpp@localhost connection n times. PerformTest is the entry
 * point; it returns true only when a prefix with a numeric suffix was found and its test started.
 * Send tests are split into batches of at most 100,000, each queued on the user's message thread
 * between Started and Completed markers. GetTestID keeps a running test number in a tag on the
 * outgoing queue.
 */
using System;
using System.Text;
using System.Threading;

namespace Ozeki
{
    public class OzTests
    {
        private const int batch = 100000;
        /// <summary>
        /// Counts batches across all tests and users; it is used only in the trace log line.
        /// </summary>
        static int round = 0;

        private const string TEST_RECONNECT = "_OZ_TEST_RECONNECT_";

        private const string TEST_LOG = "_OZ_TEST_LOG_";

        private const string TEST_SEND = "_OZ_TEST_SEND_";



        public static bool PerformTest(OzC user, OzMessageDeliveryTask task)
        {
            // System messages are never treated as commands.
            if (task.Message.IsSystemMessage())
                 return false;
           
            if (isTestSend(user, task))
                return true;

            if (isTestLog(user, task))
                return true;

            if (isTestReconnect(user, task))
                return true;

            return false;
        }

        private static bool isTestReconnect(OzC user, OzMessageDeliveryTask task)
        {
            int count;
            if (!task.Message.Text.StartsWith(TEST_RECONNECT))
                return false;

            // Everything after the prefix must parse as an int; for example,
            // '_OZ_TEST_RECONNECT_3' gives 3. Any other text returns false, and the message is not
            // treated as a test.
            var countText = task.Message.Text.Substring(TEST_RECONNECT.Length);
            if (!Int32.TryParse(countText, out count))
                return false;

            testReconnect(user, count);
            return true;
        }


        private static void testReconnect(OzC user, int count)
        {
            // Runs asynchronously on the main thread, so PerformTest returns before any reconnect
            // happens.
            user.RunOnMainThreadAsync("OzTest/testReconnect", () =>
             {                 
                 var smpp = OzConnectionManager.Instance["smpp@localhost"];
                 if (smpp == null)
                 {
                     OzLogger.Log(user.LogSource, LogLevel.Critical, "Could not find connection smpp@localhost, to perform the reconnect test");
                     return;
                 }

                 // Each cycle takes at least five seconds, so a count of 3 keeps the job busy for
                 // over 15 seconds; the logged attempt numbers start at 0.
                 for (var i = 0; i < count; i++)
                 {
                     reconnect(smpp);
                     OzLogger.Log(user.LogSource, LogLevel.Normal, "Reconnect attempt " + i);
                 }
             });
        }

        private static void reconnect(OzC c)
        {
            c.Disconnect("");
            Thread.Sleep(5000); //Better wait a bit, to give other processes to stop for the disconnect
            c.Connect();
        }

        private static bool isTestLog(OzC user, OzMessageDeliveryTask task)
        {
            int count;
            if (! task.Message.Text.StartsWith(TEST_LOG))
                return false;

            var countText = task.Message.Text.Substring(TEST_LOG.Length);
            if (!Int32.TryParse(countText, out count))
                return false;

            testLogWrite(user, count);

            return true;
        }

        private static void testLogWrite(OzC user, int count)
        {
            // Queued asynchronously like the reconnect test; each line starts with its index
            // followed by a generated random string.
            user.RunOnMainThreadAsync("OzTest/testLogWrite", () =>
            {
                for (var i = 0; i < count; i++)
                {
                    var text = i.ToString() + ". " + CyneTraStrings.RandomString(2048);
                    OzLogger.Log(user.LogSource, LogLevel.Normal, text);
                }
            });
        }


        private static bool isTestSend(OzC user, OzMessageDeliveryTask task)
        {
            int count;

            if (!task.Message.Text.StartsWith(TEST_SEND))
                return false;

            var countText = task.Message.Text.Substring(TEST_SEND.Length);
            if (!Int32.TryParse(countText, out count))
                return false;

            testSend(user, task.Message, count);

            return true;

        }


        private static void testSend(OzC user, OzMessage msg, int count)
        {
            // One ID is shared by all batches of this run, built from the next test number and the
            // current time.
            string testID = "Test " + GetTestID(user) + " at " + OzDateTime.NowMySQLString;

            int toSend = 1;
            int offset = 0;
            // For example, 250,000 runs batches of 100,000 at offset 0, 100,000 at offset 100,000
            // and 50,000 at offset 200,000. A count of 0 still runs one batch that holds only the
            // two markers.
            while (toSend > 0)
            {

                if (count <= batch)
                {
                    toSend = count;
                    count = 0;
                }
                else
                {
                    toSend = batch;
                    count = count - batch;
                }

                // The closure captures the variables toSend and offset themselves, not copies, so
                // it depends on the job running before the loop updates them.
                user.MessageThread.RunJobSync("OzTest/testSend", () =>
                     {
                         testSendBatch(testID, user, msg, toSend, offset);
                     });

                if (count == 0)
                    break;

                offset += batch;
            }


        }

        private static void testSendBatch(string testID, OzC user, OzMessage msg, int count, int offset)
        {
            int qstart = Environment.TickCount;
            int mstart = qstart;
            user.Busy.SetBusy("Test queuing");

            OzLogger.Log(user.LogSource, LogLevel.Trace, "Queueing started with " + count.ToString() + " messages. Round " + (round++).ToString());

            // Two extra slots: index 0 holds the Started marker and the last index holds the
            // Completed marker, both numbered 0. Messages 1..count are numbered i + offset, so
            // numbering continues across batches, with the second batch starting at 100,001.
            OzMessageDeliveryTask[] messages = new OzMessageDeliveryTask[count + 2];

            var task = createTask(msg, testID, 0, "Started. " + testID);

            messages[0] = task;

            for (int i = 1; i < count + 1; i++)
            {

                messages[i] = createTask(msg, testID, i + offset, null);

            }

            task = createTask(msg, testID, 0, "Completed. " + testID);
            messages[count + 1] = task;

            user.Busy.ClearBusy("Test queuing");

            var t = (Environment.TickCount - mstart) / 1000.0;
            OzLogger.Log(user.LogSource, LogLevel.Normal, "Message creation complete for " + count.ToString() + " messages in " + string.Format("{0:#,0.####}", t) + " secs.");
            mstart = Environment.TickCount;

            // Counters are reset after the messages are created, so GetCounters reports only the
            // queuing of this batch.
            user.Msg.ResetCounters();
            foreach (var m in messages)
            {
                user.Msg.Out(m);
            }

            int qend = Environment.TickCount;

            t = (qend - mstart) / 1000.0;
            var total = (qend - qstart) / 1000.0;
            OzLogger.Log(user.LogSource, LogLevel.Normal, "Queueing complete for " + count.ToString() + " messages in " + string.Format("{0:#,0.####}", t) + " secs.");
            OzLogger.Log(user.LogSource, LogLevel.Normal, "MessageCreation + Queueing " + count.ToString() + " messages in " + string.Format("{0:#,0.####}", total) + " secs.");
            OzLogger.Log(user.LogSource, LogLevel.Normal, "* ", "Queuing results:\r\n" + user.Msg.GetCounters(), true);
        }

        private static OzMessageDeliveryTask createTask(OzMessage msg, string testID, int i, string text = null)
        {
            var newMsg = new OzMessage();
            newMsg.FromAddress = msg.FromAddress;            
            // Each message gets its own random eight-digit recipient with a '+' prefix.
            newMsg.ToAddress = "+" + CyneTraStrings.RandomIntString(8);

            newMsg.FromConnection = msg.FromConnection;
            newMsg.ToConnection = msg.ToConnection;

            if (text == null)
            {
                StringBuilder sb = new StringBuilder(64);
                sb.Append(testID);
                sb.Append(" Msg ");
                // Numbers are zero-padded to seven digits, so 42 becomes '0000042'; from 1,000,000
                // upward no random text is appended.
                sb.Append(i.ToString().PadLeft(7, '0'));
                if (i < 1000000)
                {
                    sb.Append(". Text: ");
                    sb.Append(CyneTraStrings.RandomString());
                }

                newMsg.Text = sb.ToString();
            }
            else
                newMsg.Text = text;

            return new OzMessageDeliveryTask(newMsg);
        }

        public static string GetTestID(OzC user) 
        {
            // A missing or empty tag counts as 0, so the first call returns '1'. The new value is
            // written back and the queue item updated, so later calls continue the sequence.
            string testCountText = user.Msg.Qm.Out.Tags.GetTag("Test_Count");

            if (String.IsNullOrEmpty(testCountText))
                testCountText = "0";

            int count = CyneTraStrings.ToInt(testCountText);
            count++;

            user.Msg.Qm.Out.Tags.AddTag("Test_Count", count.ToString());
            user.Msg.Qm.UpdateItem(user.Msg.Qm.Out);

            return count.ToString();
        }

    }
}

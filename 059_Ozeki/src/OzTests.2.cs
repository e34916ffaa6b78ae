/*
 * Watches outgoing message text for command prefixes that are followed by an integer count, and
 * runs a load test on that count: bulk message sending, bulk log writing, or repeated reconnects
 * of smpp@localhost. PerformTest tries send, then log, then reconnect, and the first match handles
 * the message. Sending is split into batches of at most 100000. These run one after another on the
 * user's message thread, and each batch is framed by "Started" and "Completed" marker messages.
 * The test number comes from a counter tag stored on the outgoing queue.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;
using System.Diagnostics;

namespace Ozeki
{
	public class OzTests
	{
		private const string TEST_RECONNECT = "_OZ_TEST_RECONNECT_";

		private const string TEST_LOG = "_OZ_TEST_LOG_";

		private const string TEST_SEND = "_OZ_TEST_SEND_";

		/// <summary>
		/// Counts every batch across all tests and appears only in the log line.
		/// </summary>
		private static int round = 0;

		private const int batch = 100000;

		/// <summary>
		/// Returns true only when the text was a well-formed test command. System messages are
		/// never treated as commands.
		/// </summary>
		public static bool PerformTest(OzC user, OzMessageDeliveryTask task)
		{
			if (task.Message.IsSystemMessage())
			{
				return false;
			}
			if (isTestSend(user, task))
			{
				return true;
			}
			if (isTestLog(user, task))
			{
				return true;
			}
			if (isTestReconnect(user, task))
			{
				return true;
			}
			return false;
		}

		private static bool isTestReconnect(OzC user, OzMessageDeliveryTask task)
		{
			if (!task.Message.Text.StartsWith(TEST_RECONNECT))
			{
				return false;
			}
			// The rest of the text must parse as an int, so "_OZ_TEST_RECONNECT_3" gives 3.
			// Anything else makes the message an ordinary one.
			if (!int.TryParse(task.Message.Text.Substring(TEST_RECONNECT.Length), out int result))
			{
				return false;
			}
			testReconnect(user, result);
			return true;
		}

		private static void testReconnect(OzC user, int count)
		{
			// Queued asynchronously, so the command returns before any reconnect happens.
			user.RunOnMainThreadAsync("OzTest/testReconnect", delegate
			{
				OzC oz = OzConnectionManager.Instance["smpp@localhost"];
				if (oz == null)
				{
					OzLogger.Log(user.LogSource, LogLevel.Debug, "Could not find connection smpp@localhost, to perform the reconnect test");
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						reconnect(oz);
						OzLogger.Log(user.LogSource, LogLevel.Info, "Reconnect attempt " + i);
					}
				}
			});
		}

		private static void reconnect(OzC c)
		{
			c.Disconnect("");
			// Each cycle blocks the main-thread job for five seconds, so a count of 10 takes at
			// least 50 seconds.
			Thread.Sleep(5000);
			c.Connect();
		}

		private static bool isTestLog(OzC user, OzMessageDeliveryTask task)
		{
			if (!task.Message.Text.StartsWith(TEST_LOG))
			{
				return false;
			}
			if (!int.TryParse(task.Message.Text.Substring(TEST_LOG.Length), out int result))
			{
				return false;
			}
			testLogWrite(user, result);
			return true;
		}

		private static void testLogWrite(OzC user, int count)
		{
			user.RunOnMainThreadAsync("OzTest/testLogWrite", delegate
			{
				for (int i = 0; i < count; i++)
				{
					string s = i + ". " + CyneTraStrings.RandomString(2048);
					OzLogger.Log(user.LogSource, LogLevel.Info, s);
				}
			});
		}

		private static bool isTestSend(OzC user, OzMessageDeliveryTask task)
		{
			if (!task.Message.Text.StartsWith(TEST_SEND))
			{
				return false;
			}
			if (!int.TryParse(task.Message.Text.Substring(TEST_SEND.Length), out int result))
			{
				return false;
			}
			testSend(user, task.Message, result);
			return true;
		}

		private static void testSend(OzC user, OzMessage msg, int count)
		{
			// Computed once per command, so all batches share one test ID.
			string testID = "Test " + GetTestID(user) + " at " + OzDateTime.NowMySQLString;
			int toSend = 1;
			int offset = 0;
			while (toSend > 0)
			{
				// Example: 250000 runs batches of 100000 at offset 0, 100000 at offset 100000 and
				// 50000 at offset 200000, then stops when count reaches 0. A count of 0 still runs
				// one batch that holds only the two markers.
				if (count <= batch)
				{
					toSend = count;
					count = 0;
				}
				else
				{
					toSend = batch;
					count -= batch;
				}
				// RunJobSync waits for the batch to finish, so the captured toSend and offset keep
				// their values until the loop changes them.
				user.MessageThread.RunJobSync("OzTest/testSend", delegate
				{
					testSendBatch(testID, user, msg, toSend, offset);
				});
				if (count == 0)
				{
					break;
				}
				offset += batch;
			}
		}

		private static void testSendBatch(string testID, OzC user, OzMessage msg, int count, int offset)
		{
			int startTick = Environment.TickCount;
			int phaseStart = startTick;
			user.Busy.SetBusy("Test queuing");
			OzLogger.Log(user.LogSource, LogLevel.Info, "Queueing started with " + count.ToString() + " messages. Round " + (round++).ToString());
			// Slot 0 holds the Started marker, slots 1 to count hold numbered messages, and the
			// last slot holds the Completed marker.
			OzMessageDeliveryTask[] tasks = new OzMessageDeliveryTask[count + 2];
			OzMessageDeliveryTask ozMessageDeliveryTask = createTask(msg, testID, 0, "Started. " + testID);
			tasks[0] = ozMessageDeliveryTask;
			for (int i = 1; i < count + 1; i++)
			{
				// Adding offset numbers messages across batches, so the second batch carries
				// 100001 to 200000.
				ozMessageDeliveryTask = createTask(msg, testID, i + offset);
				tasks[i] = ozMessageDeliveryTask;
			}
			ozMessageDeliveryTask = createTask(msg, testID, 0, "Completed. " + testID);
			tasks[count + 1] = ozMessageDeliveryTask;
			user.Busy.ClearBusy("Test queuing");
			double phaseSeconds = (Environment.TickCount - phaseStart) / 1000.0;
			OzLogger.Log(user.LogSource, LogLevel.Info, "Message creation complete for " + count + " messages in " + string.Format("{0:#,0.####}", phaseSeconds) + " secs.");
			phaseStart = Environment.TickCount;
			// Counters are reset here, so GetCounters at the end reports only this batch's
			// queuing.
			user.Msg.ResetCounters();
			foreach (OzMessageDeliveryTask task in tasks)
			{
				user.Msg.Out(task, false);
			}
			int endTick = Environment.TickCount;
			phaseSeconds = (endTick - phaseStart) / 1000.0;
			double totalSeconds = (endTick - startTick) / 1000.0;
			OzLogger.Log(user.LogSource, LogLevel.Info, "Queueing complete for " + count + " messages in " + string.Format("{0:#,0.####}", phaseSeconds) + " secs.");
			OzLogger.Log(user.LogSource, LogLevel.Info, "MessageCreation + Queueing " + count + " messages in " + string.Format("{0:#,0.####}", totalSeconds) + " secs.");
			OzLogger.Log(user.LogSource, LogLevel.Info, "* ", "Queuing results:\r\n" + user.Msg.GetCounters(), true, false);
		}

		private static OzMessageDeliveryTask createTask(OzMessage msg, string testID, int i, string text = null)
		{
			OzMessage ozMessage = new OzMessage();
			ozMessage.FromAddress = msg.FromAddress;
			// Each message gets a random recipient, "+" followed by a random digit string, while
			// sender and connections are copied from the command message.
			ozMessage.ToAddress = "+" + CyneTraStrings.RandomIntString(8);
			ozMessage.FromConnection = msg.FromConnection;
			ozMessage.ToConnection = msg.ToConnection;
			if (text == null)
			{
				StringBuilder stringBuilder = new StringBuilder(64);
				stringBuilder.Append(testID);
				stringBuilder.Append(" Msg ");
				// Padded to seven digits, so 42 becomes "0000042". Numbers of one million and
				// above get no random text.
				stringBuilder.Append(i.ToString().PadLeft(7, '0'));
				if (i < 1000000)
				{
					stringBuilder.Append(". Text: ");
					stringBuilder.Append(CyneTraStrings.RandomString());
				}
				ozMessage.Text = stringBuilder.ToString();
			}
			else
			{
				ozMessage.Text = text;
			}
			return new OzMessageDeliveryTask(ozMessage);
		}

		public static string GetTestID(OzC user)
		{
			// The counter lives as the "Test_Count" tag on the outgoing queue. A missing or empty
			// tag counts as 0, so the first call returns "1". UpdateItem writes the incremented
			// value back.
			string text = user.Msg.Qm.Out.Tags.GetTag("Test_Count");
			if (string.IsNullOrEmpty(text))
			{
				text = "0";
			}
			int testCount = CyneTraStrings.ToInt(text);
			testCount++;
			user.Msg.Qm.Out.Tags.AddTag("Test_Count", testCount.ToString());
			user.Msg.Qm.UpdateItem(user.Msg.Qm.Out);
			return testCount.ToString();
		}
	}
}

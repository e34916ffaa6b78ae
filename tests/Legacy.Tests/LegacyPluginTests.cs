/*
 * Runs the reporting and address-book plug-ins against a real database and an in-memory address
 * book, and checks what they log, render, store or play. Sql opens a fresh ODBC connection for
 * every call, so each Exec or Get stands alone and leaves nothing open. Tests use Exec to create
 * and reset tables and seed rows before running a plug-in, and Get to read back what the plug-in
 * wrote. Plug-ins are created by name through Program.CreateModule and driven through
 * Program.RunReporting, Program.RunAddressbook or Program.Main with the same settings and events
 * the host's command line takes. Tests clear the tables they use first, since the database
 * outlives each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyneTra;
using LegacyHost;
using ozAddressbookAPI;
using ozDatabase;
using ozReportingAPI;
using Xunit;

namespace Legacy.Tests
{
    /// <summary>
    /// The MariaDB test database (.ci/run creates it) through ODBC, as the plug-ins reach it.
    /// </summary>
    public static class Sql
    {
        private static ozSQL Open()
        {
            // A failed connect fails the calling test at once, so later SQL errors are never due
            // to a missing connection.
            ozSQL db = new ozSQL(ozSQL.CONNECTION_TYPE_ODBC, LegacyAppsTests.Db, null, new object());
            Assert.True(db.connect(), "MariaDB through ODBC");
            return db;
        }

        public static bool Exec(params string[] statements)
        {
            ozSQL db = Open();
            string error = "";
            // Statements run in order and the loop stops at the first one that fails, so that
            // statement's error decides the result and later statements are not attempted.
            foreach (string sql in statements)
                if (!db.mExec(sql, out error))
                    break;
            // The connection is closed before returning, whether or not a statement failed.
            db.disConnect();
            return error == "";
        }

        public static string Get(string sql)
        {
            ozSQL db = Open();
            string result, error;
            // mGet's result is returned as it is and the error text is not checked, so a failing
            // query shows up in the caller's assertion on the value.
            db.mGet(sql, out result, out error);
            db.disConnect();
            return result;
        }
    }

    /// <summary>
    /// Runs the reporting and address-book plug-ins as LegacyHost's report and addressbook modes
    /// do.
    /// </summary>
    public class LegacyPluginTests
    {
        private static HostReporting Host(string name)
        {
            // A random eight-digit suffix gives each test its own host name, so no two tests share
            // one.
            return new HostReporting("test-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        [Fact]
        public void SoundReportingActsOnTheEventsTheFormSwitchesOn()
        {
            HostReporting host = Host("sound");
            // Only the accepted event has its box switched on, with a sound file that does not
            // exist, and the delivery-error box is off. The single logged line shows that the
            // accepted event tried to play and the failed event did nothing.
            Assert.True(Program.RunReporting((OzReportingEventsImpl)Program.CreateModule("ralvaBex.Main"), host, null, "Sound notifications",
                LegacyAppsTests.Settings("cbAccepted=on", "SoundFileOnAccepted=/nonexistent/accepted.wav", "cbDeliveryError=off"),
                new List<string[]> { new[] { "accepted", "+3610", "+36201111111", "Hello" }, new[] { "failed", "+3610", "+36202222222", "Hello" } }));
            Assert.Equal(new[] { "Cannot find sound file." }, host.Logged.ToArray());
        }

        [Fact]
        public void SoundReportingReadsOutAnIncomingMessageHoldingASlash()
        {
            HostReporting host = Host("sound-received");
            // The message text contains a slash. Besides returning true, the run must not end up
            // looking for a sound file it cannot find.
            Assert.True(Program.RunReporting((OzReportingEventsImpl)Program.CreateModule("ralvaBex.Main"), host, null, "Sound notifications",
                LegacyAppsTests.Settings("cbMessageReceived=on"),
                new List<string[]> { new[] { "received", "+36201111111", "+3610", "see 1/2" } }));
            Assert.DoesNotContain("Cannot find sound file.", host.Logged);
        }

        [Fact]
        public void ReportRunKeepsThePlugInRunningUntilItsSoundHasPlayed()
        {
            // A fresh temporary folder holds the WAV file, the pacing script, the ALSA
            // configuration and the recorded output, and is deleted with all of them at the end.
            string dir = Path.Combine(Path.GetTempPath(), "sound-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            // two seconds of 8 kHz 16-bit mono
            byte[] samples = new byte[32000];
            // The repeating 0..63 byte pattern lets the recorded bytes be compared with the source
            // byte for byte.
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (byte)(i % 64);
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, "accepted.wav"))))
            {
                // This writes a standard RIFF/WAVE header. The RIFF size is 36 header bytes after
                // it plus the data. The fmt chunk is 16 bytes: PCM (format 1), one channel, 8000
                // samples a second, 16000 bytes a second (8000 × 2 bytes), block align 2 and 16
                // bits. The data chunk and its length follow.
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + samples.Length);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(8000);
                w.Write(16000);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(samples.Length);
                w.Write(samples);
            }
            // the sound device: a file, filled at a device's pace
            File.WriteAllText(Path.Combine(dir, "pace.py"), "import sys, time\nwith open(sys.argv[1], 'wb') as out:\n    while True:\n        chunk = sys.stdin.buffer.read(3200)\n"
                + "        if not chunk:\n            break\n        out.write(chunk)\n        out.flush()\n        time.sleep(0.1)\n");
            // The default PCM device becomes ALSA's file plug-in over a null device, piping the
            // raw samples to the script. The script writes them to played.raw in chunks of 3200
            // bytes with 0.1 s sleeps, so at most 32000 bytes a second.
            File.WriteAllText(Path.Combine(dir, "asound.conf"), "pcm.!default { type file; slave { pcm { type null } } file \"| python3 " + dir + "/pace.py " + dir + "/played.raw\" format \"raw\" }\n");
            // ALSA reads this variable when the plug-in opens the device, so it is set before Main
            // runs and cleared again in finally.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", Path.Combine(dir, "asound.conf"));
            try
            {
                // Report mode runs with --menu, the form's settings, one accepted event and a
                // four-second wait, which the two-second sound fits within; Main must return 0.
                Assert.Equal(0, Program.Main(new[] { "report", "ralvaBex.Main", "--menu", "Sound notifications", "cbAccepted=on", "SoundFileOnAccepted=" + Path.Combine(dir, "accepted.wav"),
                    "--event", "accepted", "+3610", "+36201111111", "Hello", "--wait", "4" }));
                // the device's file takes its last buffer only when the device is closed
                byte[] played = File.ReadAllBytes(Path.Combine(dir, "played.raw"));
                // At least half of the 32000 bytes, 16000, must have been played, and the played
                // bytes must be the start of the samples in order.
                Assert.True(played.Length >= samples.Length / 2, played.Length + " of " + samples.Length + " bytes played");
                Assert.Equal(samples.Take(played.Length), played);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SqlReportingListsTheLoggedMessages()
        {
            // The tables are created if missing and the outbox is emptied, so the report sees
            // exactly the one row inserted here.
            Assert.True(Sql.Exec("CREATE TABLE IF NOT EXISTS outbox (username varchar(30), msgtype varchar(30), msgid varchar(60), callbackid varchar(60), sender varchar(30), receiver varchar(30), msgdata text, acceptedfordeliverytime varchar(30), deliveredtonetworktime varchar(30), deliveredtohandsettime varchar(30), operator varchar(30), status varchar(30), errormessage varchar(200), cost varchar(10))",
                "CREATE TABLE IF NOT EXISTS inbox (username varchar(30), msgtype varchar(30), msgid varchar(60), sender varchar(30), receiver varchar(30), msgdata text, senttime varchar(30), receivedtime varchar(30), operator varchar(30))",
                "DELETE FROM outbox",
                "INSERT INTO outbox VALUES ('admin','SMS:TEXT','m1','','+3610','+36201111111','Hello one','2026-12-01 10:00:00','','','egg','delivered','','1')"));
            HostReporting host = Host("sql");
            // Database type and connection string come as a separate argument. The settings select
            // all users and operators, outgoing messages, and a time range that holds the row's
            // accepted time; no events are passed.
            Assert.True(Program.RunReporting((OzReportingEventsImpl)Program.CreateModule("seltaNex.Main"), host, new[] { "Odbc", LegacyAppsTests.Db }, "Reporting",
                LegacyAppsTests.Settings("GUIUSERNAME=admin", "repDirection=out", "repUser=_All", "repOperator=_All", "repStartTime=2026-11-01", "repStopTime=2026-12-31"),
                new List<string[]>()));
            // The first page must show the user, operator and 1 in one table row, and the receiver
            // and text side by side in another.
            Assert.Contains("<tr><td>admin</td><td>egg</td><td>1</td></tr>", host.Pages[0]);
            Assert.Contains("<td>+36201111111</td><td>Hello one</td>", host.Pages[0]);
        }

        [Fact]
        public void SqlAddressbookStoresContactsAndSubscriptions()
        {
            // Contacts, groups and memberships are emptied and only Alice is inserted directly, so
            // Bob, the group and every membership below come from the plug-in.
            Assert.True(Sql.Exec("CREATE TABLE IF NOT EXISTS Contact (id int AUTO_INCREMENT PRIMARY KEY, name varchar(100), mobile varchar(200), telephone varchar(200), fax varchar(200), email varchar(200), im varchar(200), other varchar(200), comment varchar(200), createTime datetime)",
                "CREATE TABLE IF NOT EXISTS ContactGroup (id int AUTO_INCREMENT PRIMARY KEY, name varchar(100), useraccount varchar(100), subscribekeyword varchar(50), greetingmessage varchar(200), unsubscribekeyword varchar(50), byemessage varchar(200), allowsubscription varchar(10))",
                "CREATE TABLE IF NOT EXISTS Membership (groupId int, contactId int)",
                "DELETE FROM Contact", "DELETE FROM ContactGroup", "DELETE FROM Membership",
                "INSERT INTO Contact (name, mobile, telephone, fax, email, im, other, comment, createTime) VALUES ('Alice','+36201111111','','','','','','',NOW())"));
            IAddressbookEvents book = (IAddressbookEvents)Program.CreateModule("zennoZa.Main");
            // Each create template inserts a row with the $-named fields filled in and ends with
            // SELECT LAST_INSERT_ID(), which returns the id the insert just gave that row. The
            // commands add Bob, create News with its join and leave keywords and messages, then
            // deliver the join keyword twice: in lower case from a number not in the book, and in
            // upper case from Bob.
            Assert.True(Program.RunAddressbook(book, "test-addressbook", LegacyAppsTests.Settings("ConnectionType=Odbc", "ConnectionString=" + LegacyAppsTests.Db,
                    "SQLCCreate=INSERT INTO Contact (name, mobile, telephone, fax, email, im, other, comment, createTime) VALUES ('$name', '$mobile', '$telephone', '$fax', '$email', '$im', '$other', '$comment', '$createTime');SELECT LAST_INSERT_ID();",
                    "SQLGCreate=INSERT INTO ContactGroup (name, useraccount, subscribekeyword, greetingmessage, unsubscribekeyword, byemessage, allowsubscription) VALUES ('$name', '$useraccount', '$subscribekeyword', '$greetingmessage', '$unsubscribekeyword', '$byemessage', '$allowsubscription');SELECT LAST_INSERT_ID();"),
                new List<string[]> { new[] { "add", "Bob", "+36202222222" }, new[] { "group", "News", "JOIN", "Welcome", "LEAVE", "Bye" }, new[] { "receive", "+36203333333", "+3610", "join" }, new[] { "receive", "+36202222222", "+3610", "JOIN" } }, 2));
            // Alice was never added through the plug-in, so finding her shows that LookupName
            // reads the table itself.
            Assert.Equal("Alice", book.LookupName("+36201111111"));
            Assert.Equal("+36202222222", Sql.Get("SELECT mobile FROM Contact WHERE name='Bob'"));
            // The two memberships of News come from the plug-in and match the two join messages,
            // one of them in lower case from a number not in the book.
            Assert.Equal("2", Sql.Get("SELECT COUNT(*) FROM Membership m JOIN ContactGroup g ON g.id = m.groupId WHERE g.name='News'"));
        }

        [Fact]
        public void AGroupExportedAsCsvAndImportedAgainKeepsItsComments()
        {
            // Book keeps everything in the base class's lists, so export and import run without a
            // database.
            Book book = new Book();
            ozContactGroup group = new ozContactGroup("News");
            book.CreateGroup(group);
            ozContact alice = new ozContact("Alice", "+36201111111") { Comment = "met at work" };
            book.CreateContact(alice);
            book.AddToGroup(group, alice);
            MemoryStream ms;
            // Export writes only the given group's contacts to a new stream, which is saved to a
            // temporary file because Import takes a path.
            Assert.Equal(ContactResult.Successful, book.Export(out ms, FormatType.Csv, group));
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, ms.ToArray());
            Book copy = new Book();
            Assert.Equal(ContactResult.Successful, copy.Import(file, FormatType.Csv));
            File.Delete(file);
            // The comment must survive the CSV round trip and be found again on the contact looked
            // up by name in the copy.
            Assert.Equal("met at work", copy.Find("Alice", PropertyType.Name).Comment);
        }

        [Fact]
        public void ASpreadsheetThatLeavesOutEmptyCellsIsImportedIntoTheRightColumns()
        {
            string file = Path.GetTempFileName();
            // The workbook's header row names four columns. Bob's row has a name, then a cell with
            // ss:Index="4", which skips Mobile and Telephone and places the address under Email.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Sheet1\"><Table>"
                + "<Row><Cell><Data ss:Type=\"String\">Name</Data></Cell><Cell><Data ss:Type=\"String\">Mobile</Data></Cell><Cell><Data ss:Type=\"String\">Telephone</Data></Cell><Cell><Data ss:Type=\"String\">Email</Data></Cell></Row>"
                + "<Row><Cell><Data ss:Type=\"String\">Bob</Data></Cell><Cell ss:Index=\"4\"><Data ss:Type=\"String\">bob@example.com</Data></Cell></Row>"
                + "</Table></Worksheet></Workbook>");
            Book book = new Book();
            Assert.Equal(ContactResult.Successful, book.Import(file, FormatType.Excel));
            File.Delete(file);
            ozContact bob = book.Find("Bob", PropertyType.Name);
            // The skipped cells must stay empty rather than shift the address into Mobile.
            Assert.Empty(bob.Mobile);
            Assert.Equal(new[] { "bob@example.com" }, bob.Email);
        }

        /// <summary>
        /// An address book that keeps its contacts and groups in memory only.
        /// </summary>
        private class Book : OzAddressbookEventsImpl
        {
            /// <summary>
            /// These overrides only add to the lists kept by OzAddressbookEventsImpl and
            /// ozContactGroup and always report success.
            /// </summary>
            public override ContactResult CreateContact(ozContact contact) { Contacts.Add(contact); return ContactResult.Successful; }
            public override ContactResult CreateGroup(ozContactGroup group) { Groups.Add(group); return ContactResult.Successful; }
            public override ContactResult AddToGroup(ozContactGroup group, ozContact contact) { group.Contacts.Add(contact); return ContactResult.Successful; }
        }
    }
}

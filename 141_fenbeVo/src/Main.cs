/*
 * Runs incoming SMS messages through an ASP.NET page hosted in-process and turns the page output
 * into reply messages. OnInit resolves paths under the server's config directory, loads the saved
 * configuration form, makes sure a starter script and an output file exist, registers the menu
 * items and creates the host. Each message is URL-encoded into a query string and served by the
 * host; the output is logged, saved to the output file and parsed into responses. The
 * configuration form is the shared state: the script path and date format are read from it at each
 * use, and posting it saves the settings and rebuilds the host.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;

using ozApplicationAPI;

namespace fenbeVo
	{
	public class Main : OzApplicationEventsImpl
		{
		private const int ERROR_BASE = 4400;
		public const int ERROR_CANNOTCREATE_DEFAULTSCRIPT = 4400;
		public const int ERROR_CANNOTEXECUTE_SCRIPT = 4401;
		public const int ERROR_CANNOTFIND_SCRIPT = 4402;
		public const int ERROR_CANNOTDISPLAY_SCRIPT = 4403;
		public const int ERROR_CANNOTSAVE_OUTPUT = 4404;
		public const int ERROR_CANNOTCREATE_HOST = 4405;

		private const int INFO_BASE = 4470;
		public const int INFO_HOST_CREATED = 4471;
		public const int INFO_HOST_CREATING = 4472;

		/// <summary>
		/// Modes for DisplayFile: text shows the script source with a line count, HTML shows the
		/// saved page output escaped.
		/// </summary>
		public const int VIEW_TEXT = 1;
		public const int VIEW_HTML = 2;

		private string configDir;
		private string configFileName;
		private string scriptFileName;
		private string outputFileName;
		/// <summary>
		/// One form instance lives for the whole application and is shared by LoadForm, SaveForm
		/// and the menu handlers, so values typed into it persist between menu clicks.
		/// </summary>
		private readonly Form1 configForm = new Form1();

		/// <summary>
		/// Stays null when creation fails in OnInit; RecreateHost replaces it only after a new host
		/// is built.
		/// </summary>
		private OzUtilASP.AspHost host = null;

		/// <summary>
		/// Initializes application. Called by WFE
		/// </summary>
		public override void OnInit()
			{
			configDir = SmsServer.GetConfigDir();
			configFileName = configDir + System.IO.Path.DirectorySeparatorChar + "config.txt";
			scriptFileName = configDir + System.IO.Path.DirectorySeparatorChar + "sample.aspx";
			outputFileName = configDir + System.IO.Path.DirectorySeparatorChar + "output.htm";
			// The default path goes into the form first so that LoadForm can overwrite it with a
			// saved one; reading it back afterwards picks whichever value won.
			configForm.SetScriptFileName(scriptFileName);
			SmsServer.LoadForm(configForm, configFileName);
			scriptFileName = configForm.GetScriptFileName();
			MakeDefaultScript(scriptFileName);
			// The empty output file keeps "Last output" from reporting a missing file before any
			// message has arrived.
			if (!System.IO.File.Exists(outputFileName))
				System.IO.File.Create(outputFileName).Close();
			RegisterMenuItems();
			if (host == null)
				{
				try
					{
					// The host's assembly is copied into a bin folder beside the script, replacing
					// any older copy, so the page directory has a current copy of it.
					string path = System.IO.Path.GetDirectoryName(scriptFileName);
					string binDir = path + CyneTra.CyneTraStrings.FileSep + "bin";
					CyneTra.CyneTraWindows.OzCreateDirIfNe(binDir);
					string curdir = System.IO.Directory.GetCurrentDirectory();
					string curdirup2 = configDir + CyneTra.CyneTraStrings.FileSep + ".." + CyneTra.CyneTraStrings.FileSep + "..";
					string sourcefile = curdir+CyneTra.CyneTraStrings.FileSep+"OzUtilASP.dll";
					// When the DLL is not in the working directory, the copy source falls back to
					// the directory two levels above the config directory.
					if (!System.IO.File.Exists(sourcefile))
						//due to bugs in Lanlemex.exe's working dir make a workaround:
						sourcefile = curdirup2+CyneTra.CyneTraStrings.FileSep+"OzUtilASP.dll";
					string destfile = binDir + CyneTra.CyneTraStrings.FileSep + "OzUtilASP.dll";
					if (System.IO.File.Exists(destfile))
						System.IO.File.Delete(destfile);
					System.IO.File.Copy(sourcefile, destfile);
					string dir = CyneTra.CyneTraStrings.SimplifyPath(path);
					string file = System.IO.Path.GetFileName(scriptFileName);
					SmsServer.Log(String.Format("INFO {0}: New asp host: {1}, {2}. ", INFO_HOST_CREATING, path, file));
					// host is assigned only after the constructor returns, so any failure above
					// leaves it null and is logged rather than thrown.
					host = new OzUtilASP.AspHost(dir, file);
					SmsServer.Log(String.Format("INFO {0}: Asp host created: {1}, {2}. ", INFO_HOST_CREATED, path, file));
					}
				catch (Exception e)
					{
					SmsServer.Log(String.Format("ERROR {0}: Cannot create asp host: {1}. ",
						ERROR_CANNOTCREATE_HOST, e));
					}
				}
			}

		/// <summary>
		/// Returns description of this applications.
		/// </summary>
		public override OzApplicationDescription OnGetDescription()
			{
			OzApplicationDescription description = new OzApplicationDescription();
			description.ServiceName = "ASP.Net SMS";
			description.ServiceIcon80X56 = "asp.gif";
			description.ServiceDescription = "You may write an ASP script, that allows you to run VB.Net or C#.Net code when an SMS message arrives. "+
				"This ASP script can implement any logic to do various tasks with the incoming messages, and optionally  send response SMS messages.  "+
				"Documentation: <a href='https://sms-docs.example/index.php?owpn=2400'>https://sms-docs.example/index.php?owpn=2400</a> ";
			description.ServiceDescriptionShort = "An an ASP script, that allows you to run VB and C# code.";
			description.ServiceGroup = "Incoming SMS message processing and autoresponding services";
			description.LicenceName = "ASP";
			return description;
			}

		
		/// <summary>
		/// Handle incoming message event.
		/// Generate response sms will be sent, if any.
		/// </summary>
		public override bool OnMessageReceviedSendResponse(ozApplicationAPI.OzApplicationSMS sms, out ozApplicationAPI.OzApplicationSMS responseSms)
			{
				string result;
				OzApplicationSMS[] responses = null;
				responseSms = null;

				try
					{
					// The page sees the SMS fields as query string values, e.g.
					// Request.QueryString["sender"] in the starter script.
					result = host.ServePage (this.SmsToQueryString(sms));
					SmsServer.Log(result);
					CyneTra.CyneTraStrings.OzSaveFile(outputFileName, result);
					SmsServer.ParseMessages (result, ref responses);
					// Every parsed response except the last is sent right away, and the last is
					// handed back to the caller. With three responses, the first two go through
					// SendMessage and the third becomes responseSms. With none, responseSms stays
					// null and true is still returned.
					for(int i=0; i<responses.Length-1; i++)
						SmsServer.SendMessage(responses[i]);
					if (responses.Length>0)
						responseSms = responses[responses.Length-1];
					return true;
					}
				catch (Exception e)
					{
					// Any failure in serving, saving, parsing or sending ends here, and the method
					// reports false with no response.
					SmsServer.Log(String.Format("ERROR {0}: Cannot save output file ({1}). {2}",
						ERROR_CANNOTSAVE_OUTPUT, outputFileName, e.Message));
					responseSms = null;
					return false;
					}
			}  //bool OnMessageReceviedSendResponse

		/// <summary>
		/// Register notepad menu item
		/// </summary>
		private void RegisterMenuItems()
			{
			SmsServer.RegisterMenuItem("Script setup", true, true);
			SmsServer.RegisterMenuItem("View source", true, true);
			SmsServer.RegisterMenuItem("Last output", true, true);
			}  //void RegisterMenuItems()


		/// <summary>
		/// Menu item click handler
		/// </summary>
		/// <param name="menuItemName">Name of selected menu item</param>
		/// <returns>text, html, form or null</returns>
		public override object OnMenuItemClick(string menuItemName)
			{
			// Menu names must match those registered in RegisterMenuItems exactly; unknown names
			// yield an empty string.
			switch (menuItemName)
				{
				case "Script setup":
					string newfname = configForm.GetScriptFileName();
					scriptFileName = newfname;
					// Returning the form itself makes the server display it for editing.
					return configForm;
				case "View source":
					scriptFileName = configForm.GetScriptFileName();
					return DisplayFile(scriptFileName, VIEW_TEXT);
				case "Last output":
					return DisplayFile (outputFileName, VIEW_HTML);
				default:
					return "";
				}
			}

		/// <summary>
		/// Handle form post from the main form (or configuration form or any other)
		/// </summary>
		/// <param name="postData">x-www-request data</param>
		/// <returns>form that will be show next</returns>
		public override object OnFormPost(Hashtable postData, string menuItemName)
			{
			// Only the setup form's post is handled. The settings are saved, a starter script is
			// created at a new path if needed, and the host is rebuilt against that path.
			if (menuItemName == "Script setup")
				{
				SmsServer.SaveForm(configForm, configFileName);
				scriptFileName = configForm.GetScriptFileName();
				MakeDefaultScript(scriptFileName);
				RecreateHost();
				return configForm;
				}
			return "";
			}  //Form OnFormPost

		/// <summary>
		/// Creates a new asp host for the current script file.
		/// </summary>
		private void RecreateHost()
			{
			try
				{
				string path = System.IO.Path.GetDirectoryName(scriptFileName);
				string binDir = path + CyneTra.CyneTraStrings.FileSep + "bin";
				CyneTra.CyneTraWindows.OzCreateDirIfNe(binDir);
				string destfile = binDir + CyneTra.CyneTraStrings.FileSep + "OzUtilASP.dll";
				// Unlike OnInit, an existing bin copy is kept. The source is the location of the
				// already loaded host assembly rather than a file found by path.
				if (!System.IO.File.Exists(destfile))
					System.IO.File.Copy(typeof(OzUtilASP.AspHost).Assembly.Location, destfile);
				string file = System.IO.Path.GetFileName(scriptFileName);
				SmsServer.Log(String.Format("INFO {0}: New asp host: {1}, {2}. ", INFO_HOST_CREATING, path, file));
				// On failure the previous host stays in place, still serving the old script.
				host = new OzUtilASP.AspHost(CyneTra.CyneTraStrings.SimplifyPath(path), file);
				SmsServer.Log(String.Format("INFO {0}: Asp host created: {1}, {2}. ", INFO_HOST_CREATED, path, file));
				}
			catch (Exception e)
				{
				SmsServer.Log(String.Format("ERROR {0}: Cannot create asp host: {1}. ",
					ERROR_CANNOTCREATE_HOST, e));
				}
			}

		/// <summary>
		/// Make an inactive file beginning,
		/// if file is not exists.
		/// </summary>
		/// <param name="fileName">file name</param>
		private void MakeDefaultScript(string fileName)
			{
			try
				{
				System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
				// Only a missing file is written, so an existing script is never overwritten; the
				// append flag has no effect on a new file.
				if (!fi.Exists)
					{
					// Encoding.Unicode writes UTF-16 with a byte order mark.
					System.IO.StreamWriter sw = new System.IO.StreamWriter(
						fileName, true, System.Text.Encoding.Unicode);
					// The starter page copies each query string field into a variable. It then
					// writes one reply to the sender in a brace-delimited form: type, two empty
					// fields, destination number, text.
					sw.Write(
		"<%@ Page Language=\"C#\"%>"+
		"\r\n<%"+
		"\r\n//************************************************************"+
		"\r\n//copy the properties of the incoming SMS into local variables"+
		"\r\n//************************************************************"+
		"\r\n"+
		"\r\nstring sender = Request.QueryString[\"sender\"];"+
		"\r\nstring receiver = Request.QueryString[\"receiver\"];"+
		"\r\nstring messagedata = Request.QueryString[\"messagedata\"];"+
		"\r\nstring messageid = Request.QueryString[\"messageid\"];"+
		"\r\nstring messagetype = Request.QueryString[\"messagetype\"];"+
		"\r\nstring senttime = Request.QueryString[\"senttime\"];"+
		"\r\nstring receivedtime = Request.QueryString[\"receivedtime\"];"+
		"\r\nstring serviceprovider = Request.QueryString[\"operatornames\"];"+
		"\r\n"+
		"\r\n//************************************************************"+
		"\r\n//create the response message(s) in the following format:"+
		"\r\n//https://sms-docs.example/index.php?owpn=2355"+
		"\r\n//************************************************************"+
		"\r\nstring respmsg = \"Hello, the following message was received: \"+messagedata+ "+
		"\r\n                 \". The message was sent at \" + senttime;"+
		"\r\nstring destnum = sender;"+
		"\r\nstring resptype = \"SMS:TEXT\";"+
		"\r\n"+
		"\r\nstring resp = \"{\"+resptype+\"}{}{}{\"+destnum+\"}{\"+respmsg+\"}\";"+
		"\r\n"+
		"\r\nResponse.Write(resp);"+
		"\r\n"+
		"\r\n%>\r\n"+
		"                ");
					sw.Close();
					}
				}
			catch (Exception e)
				{
				// Errors are logged, not thrown, so startup and the form post continue without a
				// script file.
				SmsServer.Log(String.Format("ERROR {0}: Cannot create default script file {1}. {2}",
					ERROR_CANNOTCREATE_DEFAULTSCRIPT, fileName, e));
				}
			}

		private string DisplayFile(string filename, int viewMode)
			{
			StringBuilder result, outres;string rs;
			try
				{
				result = new StringBuilder();
				result.Append("<center><br>");
				result.Append("<FONT style='font-size:16px;font-weight:bold;font-color=#ef57dd'>Script file</FONT><br><br>");
				result.Append("<TABLE BORDER=1>");
				result.Append("<TR bgcolor=#ceceef><TD><b>"+filename+"</b></TD></TR>");
				result.Append("<TR BGCOLOR=#dedede><TD>");
				System.IO.FileInfo fi = new System.IO.FileInfo(filename);
				// A missing file returns just the error text, without the table begun above.
				if (!fi.Exists)
					{
					outres = new StringBuilder();
					outres.Append(String.Format("ERROR {0}: Cannot find file: {1}",
						ERROR_CANNOTFIND_SCRIPT, filename));
					SmsServer.Log(outres.ToString());
					rs = outres.ToString();
					return rs;
					}
				System.IO.StreamReader sr = new System.IO.StreamReader(filename);
				string text = sr.ReadToEnd();
				sr.Close();
				string[] lines = new string[0];
				if (viewMode==VIEW_TEXT)
					{
					// Only '<' is escaped here, which is enough to stop script text being read as
					// tags inside PRE.
					text = text.Replace("<", "&lt;");
					result.Append("<PRE>");
					// Carriage returns are dropped and the text is split on line feeds, so a file
					// ending in a newline yields an extra empty entry: "a\r\nb\r\n" gives three
					// entries and a count of 3.
					text = text.Replace("\r","");
					lines = text.Split('\n');
					foreach (string line in lines)
						{
						result.Append(line+"\r\n");
						result.Append("<BR>");
						}
					result.Append("</PRE>");
					}
				else //VIEW_HTML
					result.Append(text.Replace("&", "&amp;").Replace("<", "&lt;"));
				result.Append("</TD></TR>");
				if (viewMode==VIEW_TEXT)
					result.Append("<TR bgcolor=#ceceef><TD><b>Total number of lines: " + lines.Length + "</b></TD></TR>");
				result.Append("</TABLE>");
				rs = result.ToString();
				}
			catch (Exception e)
				{
				outres = new StringBuilder();
				outres.Append(String.Format("ERROR {0}: Cannot display script file. Reason: {1}",
					ERROR_CANNOTDISPLAY_SCRIPT, e.Message));
				SmsServer.Log(outres.ToString());
				rs = outres.ToString();
				}
			return rs;
			}  //string DisplayFile

		/// <summary>
		/// Each value is URL-encoded so characters such as '&amp;' or '=' in the message text
		/// cannot split the query string. The parameter names match what the starter script reads,
		/// with the operator names arriving under "operatornames".
		/// </summary>
		private string SmsToQueryString(OzApplicationSMS sms)
			{
			StringBuilder result = new StringBuilder();
			result.Append("messageid=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.MessageId));
			result.Append("&messagetype=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.MessageType));

			result.Append("&sender=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.Sender));
			result.Append("&receiver=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.Receiver));

			result.Append("&messagedata=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.MessageData));
			result.Append("&senttime=");
			// Both times use the form's format string at the moment of the call, so a changed
			// pattern applies to the next message.
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.SentTime.ToString(configForm.GetDateFormatString())));
			result.Append("&receivedtime=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.ReceivedTime.ToString(configForm.GetDateFormatString())));
			result.Append("&operatornames=");
			result.Append(CyneTra.CyneTraStrings.UrlEncode(sms.OperatorNames));
			return result.ToString();
			}
		}
	}

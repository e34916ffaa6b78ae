/*
 * Handles the schedulejob API command. The dispatcher fills the lowercase public properties one at
 * a time through SetParameter and then calls Execute. Execute validates joburl, sendondate and
 * messagecount, builds an OzScheduledJob, stores it in OzScheduledJobManager, logs it, and answers
 * with a standard result that carries the new job ID. When sendimmediately is set, the download of
 * the job's messages starts on a background thread after the job is stored. The response therefore
 * returns without waiting for the download or for the sends and report that follow it.
 */
using System;
using System.Linq;
using System.Reflection;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
	[OzA_NiceTypeName("ScheduleJob")]
	[OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
	[OzA_Description("This method can be used to schedule a send job. You can register an URL and a time. Ozeki SMS Gateway will download the SMS messages to be sent from the registered URL when the time comes.")]
	public class OzApi_Command_ScheduleJob : OzApi_Command
	{
		/// <summary>
		/// Command name given to the framework; the responses built by createResonse hard-code the
		/// same text.
		/// </summary>
		public override string Name
		{
			get { return "schedulejob"; }
		}

		/// <summary>
		/// The public string properties below are the command parameters. Their lowercase names are
		/// what SetProperties matches incoming parameter names against.
		/// </summary>
		[OzA_Api_Param("command", "Specifies the HTTP API command", "action=sendmessage", true, false)]
		public string command { get; set; }

		[OzA_Api_Param("username", "Specifies the username. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "username=httpuser1", true, false)]
		public string username { get; set; }

		[OzA_Api_Param("password", "Specifies the password. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "password=password123123", true, false)]
		public string password { get; set; }

		[OzA_Api_Param("sendondate", "Specifies the date and time, when the job should be downloaded. The value must use the following date format: YYYY-MM-DD hh:mm:ss. The value must be url encoded.", "sendondate=2009-12-12%2010:00:00", false, false)]
		public string sendondate { get; set; }

		[OzA_Api_Param("sendimmediately", "Set to true if the job should be sarted without delay", "true", false, false)]
		public string sendimmediately { get; set; }

		[OzA_Api_Param("responseformat", "After the gateway accepts the job, the gateway will return a response page indicating that the job was successfully scheduled. The content of the webpage is formatted according to the responseformat parameter. The currently version only supports JSON as the respone format.", "responseformat=json", false, false)]
		public string responseformat { get; set; }

		[OzA_Api_Param("jobname", "A unique name to help you identify this scheduled job", "My job #1234", true, false)]
		public string jobname { get; set; }

		[OzA_Api_Param("joburl", "The job URL contains the URL where the SMS gateway should download the messages to be sent.", "joburl=http%3A%2F%2Fwww.jobhost.example%2Fjob.php", true, false)]
		public string joburl { get; set; }

		[OzA_Api_Param("reporturl", "The report URL contains the URL where the SMS gateway should upload the status report about a completed job.", "reporturl=http%3A%2F%2Fwww.jobhost.example%2Freport.php", true, false)]
		public string reporturl { get; set; }

		[OzA_Api_Param("messagecount", "The number of scheduled messages in this job", "100", true, false)]
		public string messagecount { get; set; }

		#region setting properties

		/// <summary>
		/// Returns false when no property matches the name or when setting the value throws.
		/// </summary>
		public override bool SetParameter(string paramName, string value)
		{
			return SetProperties(paramName, value);
		}

		private bool SetProperties(string paramName, string value)
		{
			try
			{
				// Each property name is lowercased and compared with paramName as given, so
				// paramName must already be lowercase. For example, 'joburl' finds the joburl
				// property, but 'JobUrl' finds nothing and returns false. The name 'name' matches
				// the get-only Name property, whose SetValue throws, and the catch turns that into
				// false.
				PropertyInfo propertyInfo = this.GetType().GetProperties().FirstOrDefault(item => item.Name.ToLower() == paramName);
				if (propertyInfo == null)
					return false;

				// A null value throws here and ends in the catch with false. Trimming means ' 100
				// ' still parses as a count later in Execute.
				string formattedValue = value.Trim();
				Type propertyType = propertyInfo.PropertyType;
				// Every parameter property is a string, so ChangeType just passes the trimmed text
				// through.
				propertyInfo.SetValue(this, Convert.ChangeType(formattedValue, propertyType), null);
			}
			catch
			{
				return false;
			}

			return true;
		}

		#endregion

		#region schedule task

		private static void scheduleTask(OzMessageDeliveryTask task, OzApi_Context context, string sendondate)
		{
			if (string.IsNullOrEmpty(sendondate))
				return;
			DateTime dt;

			if (!DateTime.TryParse(sendondate, out dt))
			{
				OzLogger.Log(context.User.LogSource, LogLevel.Warning, "Could not parse date '" + sendondate + "', please try a different format. For exampe try YYYY-MM-DD HH:mm:ss.");
				return;
			}

			task.Message.TimeToSend = dt;
			task.Message.ValidUntil = dt.AddDays(7);
		}

		#endregion

		#region api result

		/// <summary>
		/// Checks run in the order joburl, sendondate, messagecount. The first failure returns an
		/// InvalidParameter result before any job is created or stored.
		/// </summary>
		public override OzApi_CommandResult Execute(OzApi_Context context)
		{
			// validate download link
			if (!CyneTraStrings.IsUrl(joburl))
			{
				return createResonse(OzApi_ResponseCodes.InvalidParameter,
					"The 'joburl' does not contain a valid link starting with http:// or https://");
			}

			// validate date
			DateTime dt = OzDateTime.Now;
			// When sendondate is absent the job is due now. An empty string is not absent: it
			// fails TryParse and is rejected.
			if (sendondate != null)
			{
				if (!DateTime.TryParse(sendondate, out dt))
				{
					return createResonse(OzApi_ResponseCodes.InvalidParameter,
						"The 'sendondate' parameter contains an invalid date format. Use 'YYYY-MM-DD HH:mm:ss' as the date format or simply do not include this paramter to send the job immediately.");
				}
			}

			// validate count
			int msgCount;
			// A missing messagecount is null and fails TryParse, so this parameter is required in
			// practice.
			if (!int.TryParse(messagecount, out msgCount))
			{
				return createResonse(OzApi_ResponseCodes.InvalidParameter,
					"The 'messagecount' parameter does not contain a valid integer number");
			}

			
			// Only the exact strings "true" and "1" turn this on. "True", "yes" or an absent
			// parameter leave it false, and that value replaces the job constructor's default of
			// true when it is assigned below.
			bool sendImmediately = false;
			if (sendimmediately != null)
			{
				if (sendimmediately == "true" || sendimmediately == "1")
					sendImmediately = true;
			}

			// create object
			OzScheduledJob job = new OzScheduledJob();
			job.Name = jobname;
			job.JobUrl = joburl;
			job.ReportUrl = reporturl;
			job.MessageCount = msgCount;
			// For a request without sendondate this is the moment validation ran, just before
			// CreateDate is stamped.
			job.SendOnDate = dt;
			job.CreateUser = context.User.Name;
			job.ScheduleMode = OzScheduledMode.Once;
			job.State = OzScheduledJobState.Scheduled;
			job.CreateDate = OzDateTime.Now;
			job.SendImmediately = sendImmediately;

			// The client IP is recorded only for HTTP requests; other contexts leave CreateIP
			// unset.
			if (context is OzApi_Context_HttpRequest)
			{
				var context_http = (OzApi_Context_HttpRequest)context;
				job.CreateIP = context_http.Request.Context.Request.RemoteEndPoint.Address.ToString();
			}

			// add to manager
			OzScheduledJobManager.Instance.Add(job);

			// log
			string report = "[" + job.ShortID + "] " + job.ToString();
			OzLogger.Log(OzScheduledJobManager.Instance.M.LogSource, LogLevel.Info, report);

			// create successful response task
			var res = createResonse();

			// add response parameters
			res.ResponseParams.Add("action", "schedulejob");
			// The response carries the full job ID, while the log line above identifies the job by
			// its ShortID.
			res.ResponseParams.Add("jobid", job.ID);

			// execute job
			if (job.SendImmediately)
			{
				// If the download succeeds, DownloadJob sees SendImmediately and chains execution,
				// and execution chains the report upload. This one call therefore starts the whole
				// job.
				OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzApi_Command_ScheduleJob/Execute",
					new Action(job.DownloadJob));
			}

			// all right -- success
			return res;
		}

		/// <summary>
		/// With no arguments this yields the success result: Ok with an empty message. The
		/// validation branches pass a code and text to get their error results.
		/// </summary>
		private OzApi_CommandResultStandard createResonse(
			OzApi_ResponseCodes errorCode = OzApi_ResponseCodes.Ok, string errorMessage = "")
		{
			return new OzApi_CommandResultStandard()
			{
				Command = "schedulejob",
				Code = (int)errorCode,
				Message = errorMessage
			};
		}

		#endregion

		/// <summary>
		/// Returns a fixed sample request string for this command.
		/// </summary>
		public override string GetExampleRequestHeader()
		{
			return "https://127.0.0.1:9508/api?action=schedulejob&username=httu&password=qwe123" +
				"&messagecount=123&joburl=urlencode(downloadurl)&sendondate=urlencode(2023-03-15 10:40:00)";
		}
	}
}

/*
 * Defines the driver's numbered log codes and their message templates on top of
 * CyneTra.OzErrorLog. Errors take 6100 to 6109, warnings 6110 to 6119 and infos 6120 to 6129, and
 * the three Is overrides classify any code by those ranges. Templates may hold an [MSG] token,
 * matching the "MSG" key every Report call in the driver passes with its detail text.
 */
using System.Linq;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Built once in Main.OnInit around the server's log writer.
	/// </summary>
	public class OzMtnError : CyneTra.OzErrorLog
	{
		//Errors
		private const int ERROR_BASE = 6100;
		public const int OZDRVMTN_ERROR_ERRORSTARTINGSERVICEHOST = ERROR_BASE + 1;
		public const int OZDRVMTN_ERROR_ERRORSTOPPINGSERVICEHOST = ERROR_BASE + 2;
		public const int OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION = ERROR_BASE + 3;
		public const int OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION = ERROR_BASE + 4;
		public const int OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS = ERROR_BASE + 5;
		public const int OZDRVMTN_ERROR_ERRORDURINGSENDSMS = ERROR_BASE + 6;
		public const int OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS = ERROR_BASE + 7;
		public const int OZDRVMTN_ERROR_ERRORWHILESENDING = ERROR_BASE + 8;
		/// <summary>
		/// Its template has no [MSG] token, so it reads as fixed text.
		/// </summary>
		public const int OZDRVMTN_ERROR_EMPTYREQUEST = ERROR_BASE + 9;

		/// <summary>
		/// No warning constants exist; this base only bounds the ranges used by IsError and
		/// IsWarning.
		/// </summary>
		private const int WARN_BASE = 6110;

		private const int INFO_BASE = 6120;
		public const int OZDRVMTN_INFO_SERVICEHOSTSTARTED = INFO_BASE + 1;
		public const int OZDRVMTN_INFO_SERVICEHOSTSTOPPED = INFO_BASE + 2;
		public const int OZDRVMTN_INFO_DELIVERYREPORTRECEIVED = INFO_BASE + 3;
		public const int OZDRVMTN_INFO_SMSRECEPTIONRECEIVED = INFO_BASE + 4;

		public OzMtnError(CyneTra.OzLogger defaultLogger) : base(defaultLogger)
		{ }
		
		/// <summary>
		/// Maps a code to its template and ignores paramsUrl; codes outside the list give "Unknown
		/// error code". Codes 6106 and 6108 share the same text, so only the number tells them
		/// apart.
		/// </summary>
		public override string GetMessageDescr(int errorCode, string paramsUrl)
		{
			switch (errorCode)
			{
				case OZDRVMTN_ERROR_ERRORSTARTINGSERVICEHOST:
					return "Error occured while starting the Service Host: [MSG] The Service Host will not function properly.";
				case OZDRVMTN_ERROR_ERRORSTOPPINGSERVICEHOST:
					return "Error occured while stopping the Service Host: [MSG]";
				case OZDRVMTN_ERROR_ERRORDURINGSTARTSMSNOTIFICATION:
					return "Error occured while issueing startSmsNotification: [MSG]";
				case OZDRVMTN_ERROR_ERRORDURINGSTOPSMSNOTIFICATION:
					return "Error occured while issueing stopSmsNotification: [MSG]";
				case OZDRVMTN_ERROR_ERRORDURINGGETRECEIVEDSMS:
					return "Error occured while issueing getReceivedSms: [MSG]";
				case OZDRVMTN_ERROR_ERRORDURINGSENDSMS:
					return "Error occured while sending message: [MSG]";
				case OZDRVMTN_ERROR_ERRORDURINGSENDGETSMSDELIVERYSTATUS:
					return "Error occured while issueing getSmsDeliveryStatus: [MSG]";
				case OZDRVMTN_ERROR_ERRORWHILESENDING:
					return "Error occured while sending message: [MSG]";
				case OZDRVMTN_ERROR_EMPTYREQUEST:
					return "Error occured while receiving an incoming request from SMSC: empty request received";
				case OZDRVMTN_INFO_SERVICEHOSTSTARTED:
					return "Service Host successfully started and is listening on [MSG]";
				case OZDRVMTN_INFO_SERVICEHOSTSTOPPED:
					return "Service Host stopped.";
				case OZDRVMTN_INFO_DELIVERYREPORTRECEIVED:
					return "Delivery report received from SMSC: [MSG]";
				case OZDRVMTN_INFO_SMSRECEPTIONRECEIVED:
					return "SMS message received. Message ID: [MSG]";
				default:
					return "Unknown error code";
			}
		}

		public override bool IsError(int errorCode)
		{
			// 6100 itself counts as an error although no constant uses it.
			return (errorCode >= ERROR_BASE && errorCode < WARN_BASE);
		}

		public override bool IsWarning(int errorCode)
		{
			return (errorCode >= WARN_BASE && errorCode < INFO_BASE);
		}

		public override bool IsInfo(int errorCode)
		{
			// The literal 6130 is INFO_BASE plus ten, matching the width of the other two ranges.
			return errorCode >= INFO_BASE && errorCode < 6130;
		}

	}
}

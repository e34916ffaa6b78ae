#region

using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.OzML.Commands.Result;
using Ozeki.PBX;
using Ozeki.VoIP;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the ListCallHistory command. 
    /// </summary>
    [OzA_NiceTypeName("ListCallHistory")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResult_ListCallHistory))]
    [OzA_Description("Get a list of call history entries meeting all the requirements specified in the parameters.")]
    public class OzApi_Command_ListCallHistory : OzApi_Command_Abstract
    {
        #region Fields

        private int _rowPerPage;
        private int _pageNumber;
        private DateTime _fromDate;
        private OzCallDirection _callDirection;
        private SessionState _sessionState;
        private CallType _callType;

        private readonly OzCallHistoryManager _callHistoryManager;

        #endregion

        /// <summary>
        /// <i>Optional</i>: The page number which specifies the source page which will be queried for call history entries.
        /// </summary>
        [OzA_Api_Param("PageNumber", "The page number which specifies the source page which will be queried for call history entries.", "0")]
        public string PageNumber { get; set; }

        /// <summary>
        /// <i>Optional</i>: Specifies how many entries the response will contain at maximum.
        /// </summary>
        [OzA_Api_Param("RowsPerPage", "Specifies how many entries the response will contain at maximum.", "20")]
        public string RowsPerPage { get; set; }

        /// <summary>
        /// <i>Optional</i>: The date to get call history entries from.
        /// </summary>
        [OzA_Api_Param("From", "The date to get call history entries from.", "2019-04-09 14:44:12")]
        public string From { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by the direction of the calls, can be Internal, External, Inbound and Outbound.
        /// </summary>
        [OzA_Api_Param("Direction", "Filter by the direction of the calls, can be Internal, External, Inbound and Outbound.", "Internal")]
        public string Direction { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by the source extension of the call.
        /// </summary>
        [OzA_Api_Param("Source", "Filter by the source extension of the call.", "102")]
        public string Source { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by the destination extension of the call.
        /// </summary>
        [OzA_Api_Param("Destination", "Filter by the destination extension of the call.", "101")]
        public string Destination { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by ID of the caller party in the call.
        /// </summary>
        [OzA_Api_Param("CallerId", "Filter by ID of the caller party in the call.", "102")]
        public string CallerId { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by dialed number in the call.
        /// </summary>
        [OzA_Api_Param("Dialed", "Filter by dialed number in the call.", "101")]
        public string Dialed { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by the result state of the call.
        /// </summary>
        [OzA_Api_Param("State", "Filter by the result state of the call.", "CallerHungUp")]
        public string State { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by type of the call.
        /// </summary>
        [OzA_Api_Param("Type", "Filter by type of the call.", "Audio")]
        public string Type { get; set; }

        /// <summary>
        /// <i>Optional</i>: Filter by ID of the call.
        /// </summary>
        [OzA_Api_Param("CallId", "Filter by ID of the call.", "JXDo5")]
        public string CallId { get; set; }

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "ListCallHistory";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Get a list of call history entries meeting all the requirements specified in the parameters.";

        /// <summary>
        /// Gets the value if the command can be built in request as an element.
        /// </summary>
        public override bool RequestSupported => true;

        /// <summary>
        ///  Gets the value if the command can be built in response as an element.
        /// </summary>
        public override bool ResponseSupported => true;

        /// <summary>
        /// Gets if the command needs a call to run.
        /// True if yes.
        /// </summary>
        public override bool NeedCall => false;

        /// <summary>
        /// Gets the possible responses of the command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses =>
            new List<OzApi_ResponseCodes>()
            {
                OzApi_ResponseCodes.BadRequest_302
            };

        /// <summary>
        /// Gets the category of the command. Command categories are used in the Response Code Configuration partial view.
        /// </summary>
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.Reporting;

        public OzApi_Command_ListCallHistory()
        {
            _callHistoryManager = OzCallHistoryManager.Instance;
        }

        /// <summary>
        /// This function is called when the command starts.
        /// </summary>
        /// <param name="context">Context of the command, it contains information about the OzML process in which the command is called, caller, etc.</param>
        /// <returns>The result of the command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            OzApi_CommandResultStandard error;
            // Parsing comes first because the filter below reads the parsed fields and relies on
            // empty parameters having been turned into null.
            if (!TryInitParams(out error))
            {
                return error;
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Listing call history");

            List<OzCallHistoryEntry> callHistoryEntries = _callHistoryManager
                .Where(item =>
                {
                    // Skips entries with older datetime
                    if (item.DateTime.CompareTo(_fromDate) <= 0)
                    {
                        return false;
                    }

                    bool return_flag = true;
                    // A null filter parameter means "no filter". Each later check runs only while
                    // return_flag is still true, so the first mismatch decides the result.
                    if (Direction != null)
                    {
                        return_flag = item.CallDirection.Equals(_callDirection);
                    }

                    if (Source != null && return_flag)
                    {
                        // Matching is exact and case-sensitive through string.Equals, unlike the
                        // enum filters, which were parsed case-insensitively.
                        return_flag = item.Source.Equals(Source);
                    }

                    if (Destination != null && return_flag)
                    {
                        return_flag = item.Destination.Equals(Destination);
                    }

                    if (CallerId != null && return_flag)
                    {
                        return_flag = item.CallerId.Equals(CallerId);
                    }

                    if (State != null && return_flag)
                    {
                        return_flag = item.SessionState.Equals(_sessionState);
                    }

                    if (Dialed != null && return_flag)
                    {
                        return_flag = item.DialedNumber.Equals(Dialed);
                    }

                    if (Type != null && return_flag)
                    {
                        return_flag = item.CallType.Equals(_callType);
                    }

                    if (CallId != null && return_flag)
                    {
                        return_flag = item.SessionId.Equals(CallId);
                    }

                    return return_flag;
                })
                .ToList();

            // Pages start at zero: page 2 with 20 rows starts at entry 40. Negative or very large
            // values are not range-checked here.
            int pagePos = _pageNumber * _rowPerPage;

            // A page that starts at or beyond the end returns an empty list with total 0, not the
            // real total.
            if (callHistoryEntries.Count - pagePos > 0)
            {
                // The last page may be partial: 45 matches, page 2, 20 rows gives 45 - 40 = 5
                // rows.
                int rowReturnCount = callHistoryEntries.Count - pagePos < _rowPerPage ? callHistoryEntries.Count - pagePos : _rowPerPage;
                List<OzCallHistoryEntry> returnData = callHistoryEntries.GetRange(pagePos, rowReturnCount);

                OnCompleted(false);
                // The total passed back is the count of all matching entries before paging, so
                // clients can work out the page count.
                return new OzApi_CommandResult_ListCallHistory(returnData, callHistoryEntries.Count);
            }

            OnCompleted(false);
            return new OzApi_CommandResult_ListCallHistory(new List<OzCallHistoryEntry>(), 0);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=ListCallHistory&RowsPerPage=20&PageNumber=0&From=&Direction=&Source=&Destination=&CallerId=&Dialed=&State=&Type=&CallId=&Username=HTTP_User_1&Password=qwe123";
        }

        #region Private functions

        private bool TryInitParams(out OzApi_CommandResultStandard error)
        {
            #region Rows per page

            // If 'RowPerPage' is empty use the default (20)
            if (string.IsNullOrEmpty(RowsPerPage))
            {
                // Zero or negative values pass parsing; zero gives empty pages, and a negative
                // count would make GetRange throw.
                _rowPerPage = 20;
            }
            else if (!int.TryParse(RowsPerPage, out _rowPerPage))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "RowsPerPage", Name));
                return false;
            }

            #endregion

            #region Page number

            // If 'PageNumber' is empty use the default (0)
            if (string.IsNullOrEmpty(PageNumber))
            {
                _pageNumber = 0;
            }
            else if (!int.TryParse(PageNumber, out _pageNumber))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "PageNumber", Name));
                return false;
            }

            #endregion

            #region From

            if (string.IsNullOrEmpty(From))
            {
                // The default window is based on local midnight, so the limit does not depend on
                // the time of day of the request.
                _fromDate = DateTime.Today.Subtract(new TimeSpan(14, 0, 0, 0));
            }
            else if (!DateTime.TryParseExact(From, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out _fromDate))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "From", Name));
                return false;
            }

            #endregion

            #region Direction

            if (string.IsNullOrEmpty(Direction))
            {
                // Empty becomes null so the filter treats the parameter as absent; whitespace is
                // not trimmed for the enum parameters, so it fails parsing.
                Direction = null;
            }
            else if (!Enum.TryParse(Direction, true, out _callDirection))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Direction", Name));
                return false;
            }

            #endregion

            #region State

            if (string.IsNullOrEmpty(State))
            {
                State = null;
            }
            else if (!Enum.TryParse(State, true, out _sessionState))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "State", Name));
                return false;
            }

            #endregion

            #region Type

            if (string.IsNullOrEmpty(Type))
            {
                Type = null;
            }
            else if (!Enum.TryParse(Type, true, out _callType))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.BadRequest_302,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Type", Name));
                return false;
            }

            #endregion

            #region Source

            // Whitespace-only text filters count as absent too, while non-blank values are
            // compared as given, without trimming.
            if (string.IsNullOrWhiteSpace(Source))
            {
                Source = null;
            }

            #endregion

            #region Destination

            if (string.IsNullOrWhiteSpace(Destination))
            {
                Destination = null;
            }

            #endregion

            #region CallerId

            if (string.IsNullOrWhiteSpace(CallerId))
            {
                CallerId = null;
            }

            #endregion

            #region Dialed

            if (string.IsNullOrWhiteSpace(Dialed))
            {
                Dialed = null;
            }

            #endregion

            #region CallId

            if (string.IsNullOrWhiteSpace(CallId))
            {
                CallId = null;
            }

            #endregion

            // error is an out parameter, so it must be assigned on success as well.
            error = null;
            return true;
        }

        #endregion
    }
}

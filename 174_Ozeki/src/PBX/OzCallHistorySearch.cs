using Ozeki;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki.PBX
{
    /// <summary>
    /// Represents a search.
    /// </summary>
    // primitives' names can not be changed!
    [DataContract(Name = "OzCallHistorySearch", Namespace = "Ozeki.PBX")]
    public class OzCallHistorySearch
    {
        /// <summary>
        /// Gets or sets the caller associated with this call history search entry.
        /// </summary>
        [DataMember]
        public string Caller { get; set; }
        
        /// <summary>
        /// Gets or sets the callee associated with this call history search entry.
        /// </summary>
        [DataMember]
        public string Callee { get; set; }

        /// <summary>
        /// Gets or sets the date from which these search results are.
        /// </summary>
        [DataMember]
        public string DateFrom { get; set; }

        /// <summary>
        /// Gets or sets the date until these search results are.
        /// </summary>
        [DataMember]
        public string DateTo { get; set; }

        /// <summary>
        /// Gets or sets the time from which these search results are.
        /// </summary>
        [DataMember]
        public string TimeFrom { get; set; }

        /// <summary>
        /// Gets or sets the time until these search results are.
        /// </summary>
        [DataMember]
        public string TimeTo { get; set; }

        /// <summary>
        /// Gets or sets the session state of these search results.
        /// </summary>
        [DataMember]
        public string SessionState { get; set; }

        /// <summary>
        /// Gets the start of the search interval by joining <see cref="DateFrom"/> and <see cref="TimeFrom"/>.
        /// </summary>
        /// <returns>The date and time string, or null if <see cref="DateFrom"/> is not set.</returns>
        public string GetFromDateTime()
        {
            // With no start date there is no lower bound, whatever TimeFrom holds.
            if (String.IsNullOrEmpty(DateFrom))
                return null;

            // Writes the default back into TimeFrom, so calling this method changes the object and
            // ToString shows the filled-in value.
            if (String.IsNullOrEmpty(TimeFrom))
                TimeFrom = "00:00:00";

            return DateFrom + " " + TimeFrom;
        }

        /// <summary>
        /// Gets the end of the search interval by joining <see cref="DateTo"/> and <see cref="TimeTo"/>.
        /// </summary>
        /// <returns>The date and time string, or null if <see cref="DateTo"/> is not set.</returns>
        public string GetToDateTime()
        {
            if (String.IsNullOrEmpty(DateTo))
                return null;

            // Defaulting to 23:59:59 makes the end date include its whole last day.
            if (String.IsNullOrEmpty(TimeTo))
                TimeTo = "23:59:59";

            return DateTo + " " + TimeTo;
        }

        /// <summary>
        /// Initializes a new instance of the OzCallHistorySearch class.
        /// </summary>
        public OzCallHistorySearch()
        {
            // By default the search ends today, so a new search includes today's calls.
            DateTo = OzDateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Each field is written as "Key=value;". FromString reads this format back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Caller={0};", Caller);
            sb.AppendFormat("Callee={0};", Callee);
            sb.AppendFormat("DateFrom={0};", DateFrom);
            sb.AppendFormat("DateTo={0};", DateTo);
            sb.AppendFormat("TimeFrom={0};", TimeFrom);
            sb.AppendFormat("TimeTo={0};", TimeTo);
            sb.AppendFormat("SessionState={0};", SessionState);

            return sb.ToString();
        }

        /// <summary>
        /// Values that contain ';' or '=' cannot round-trip, because the split cuts them apart.
        /// Unknown keys and parts without '=' are ignored.
        /// </summary>
        public static OzCallHistorySearch FromString(string search)
        {
            OzCallHistorySearch result = new OzCallHistorySearch();
            // A null or empty input gives the default search, which ends today.
            string[] query = (search != null) ? search.Split(';') : new string[] { };
            if (query.Length == 0)
                return result;

            foreach (string pair in query)
            {
                // A value that contains '=' keeps only the text before its first '='.
                string[] kvp = pair.Split('=');
                if (kvp.Length < 2)
                    continue;
                
                kvp[1] = kvp[1].Trim(';');
                switch (kvp[0])
                {
                    case "Caller": result.Caller = kvp[1]; break;
                    case "Callee": result.Callee = kvp[1]; break;
                    case "DateFrom": result.DateFrom = kvp[1]; break;
                    case "DateTo": result.DateTo = kvp[1]; break;
                    case "TimeFrom": result.TimeFrom = kvp[1]; break;
                    case "TimeTo": result.TimeTo = kvp[1]; break;
                    case "SessionState": result.SessionState = kvp[1]; break;
                }
            }

            return result;
        }
    }
}

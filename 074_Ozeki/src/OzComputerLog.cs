/*
 * A log captured for a computer, where Name serves as the log source shown in lists. The text is
 * kept as a single string in Log. Through IOzTabpageProvider it supplies one "Events" tab, which
 * shows that text line by line in a log viewer.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [System.Runtime.Serialization.DataContract(Name = "OzComputerLog", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Computer log")]
    [OzA_Icon(@"log_icon.png")]
    public class OzComputerLog : OzManagedItemWithDetails, IOzTabpageProvider
    {
        [System.Runtime.Serialization.DataMember]
        public string ComputerID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_List("LogSource", Order = -1000)]
        public override string Name { get; set; }


        [System.Runtime.Serialization.DataMember]
        [OzA_List("Date")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public string Date { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public string Log { get; set; }


        /// <summary>
        /// The request parameters are not used; the same single tab is always returned.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage> { createTabLogs() };
        }

        /// <summary>
        /// Splitting on CRLF, CR or LF gives one row per line whatever the line ending. For
        /// example, "a\r\nb\nc" gives three rows. Regex.Split throws ArgumentNullException when Log
        /// is null. The tab's button is hidden.
        /// </summary>
        private OzProvidedTabPage createTabLogs()
        {
            OzGPC_Logviewer gpc = new OzGPC_Logviewer(null);
            foreach (var row in System.Text.RegularExpressions.Regex.Split(Log, "\r\n|\r|\n"))
            {
                gpc.AppendToLog(row);
            }
            OzProvidedTabPage tab = new OzProvidedTabPage("Events", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
            tab.ButtonVisible = OzVisibility.Hidden;
            return tab;
        }
    }
}

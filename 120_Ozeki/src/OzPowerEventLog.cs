/*
 * Adds an "Events" tab with a log viewer for the owner's log source, placed by order -800. The tab
 * appears only when the owner implements IOzLogSource; otherwise the list of tabs stays empty.
 * createTab checks the owner again itself, because it is public and can be called directly with
 * any list.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki {
    [OzA_NiceTypeName ("Event log", ShortName = "Events")]
    [OzA_Description ("View the event log. In the event log you can see a history of actions taken place.")]
    [System.Runtime.Serialization.DataContract (Name = "OzPowerEventLog", Namespace = "Ozeki")]
    public class OzPowerEventLog : OzPower {

        protected IOzLogSource LogSourceProvider { get { return this.Owner as IOzLogSource; } }


        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) {
            List<OzProvidedTabPage> result = new List<OzProvidedTabPage>();

            if (LogSourceProvider == null)
                return result;

            createTab(result);

            return result;
        }

        public void createTab(List<OzProvidedTabPage> tabs) {

            if (LogSourceProvider == null)
                return;

            // The owner's log source and the number 500 are passed to the viewer as given.
            OzGPC_Logviewer gpc = new OzGPC_Logviewer(LogSourceProvider.LogSource, 500);
            
            OzProvidedTabPage tab = new OzProvidedTabPage("Events", gpc, "events.svg");
            tab.Order = -800;
            tabs.Add(tab);
        }
    }
}

/*
 * Groups a message, its system message and a list of file paths into one state object; the fields
 * are readonly, but the list stays mutable.
 */
using System.Collections.Generic;

namespace Ozeki {
    class OzFileDownloadStateObj {
        public readonly OzMessage Message;
        public readonly OzMessageSystem MessageSystem;
        public readonly List<string> FilePaths;
        public OzFileDownloadStateObj(OzMessage message, OzMessageSystem messageSystem, List<string> filePaths) {
            Message = message;
            MessageSystem = messageSystem;
            FilePaths = filePaths;
        }
    }
}

/*
 * Bundles a message, its system message and a list of file paths, with each field fixed at
 * construction; the list is held by reference, so its contents can still change.
 */
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzFileDownloadStateObj
    {
        public readonly OzMessage Message;
        public readonly OzMessageSystem MessageSystem;
        public readonly List<string> FilePaths;

        public OzFileDownloadStateObj(OzMessage message, OzMessageSystem messageSystem, List<string> filePaths)
        {
            Message = message;
            MessageSystem = messageSystem;
            FilePaths = filePaths;
        }
    }
}

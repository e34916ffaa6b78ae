/*
 * Supplies "MasterLib.js" as the file name and the jQuery, jQuery UI, Bootstrap, alerts and
 * draggable scripts to the OzMasterStatic base.
 */
#nullable disable

namespace Ozeki
{
    public class OzMasterLibJS : OzMasterStatic
    {
        protected override string FileName
        {
            get { return "MasterLib.js"; }
        }

        protected override string filePrefix(string fileName)
        {
            // Builds a JavaScript block comment naming the given file, with CRLF line breaks
            // around it.
            return "\r\n/* -- " + fileName + " -- */\r\n\r\n";
        }

        protected override string[] AddFiles()
        {
            return new string[]
            {
                "jquery-1.11.2.min.js",
                "jquery-ui.min.js",
                "bootstrap.min.js",
                "jquery.alerts.js",
                "jquery.ui.draggable.js"
            };
        }
    }
}

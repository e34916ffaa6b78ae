/*
 * Renders a container whose CSS classes mark a connection as connected or disconnected, chosen
 * once from the constructor's flag, and adds ConnectionStateImage.css to the page head for those
 * classes.
 */
using System.Collections.Generic;

namespace Ozeki {
    public class OzGPC_ConnectionStateImage : OzGPC_Container {
        protected override List<OzHtmlHead> HeadElements() {
            List<OzHtmlHead> result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("ConnectionStateImage.css"));
            return result;
        }

        public OzGPC_ConnectionStateImage(bool state) {
            if(state) {
                Class = "ConnectionStateImage ConnectionConnected";
            } else {
                Class = "ConnectionStateImage ConnectionDisconnected";
            }
        }
    }
}

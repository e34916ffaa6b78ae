using System;

namespace Ozeki
{
    /// <summary>
    /// An IP address and port pair entered on a form.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("End point")]
    public class OzEndPoint
    {
        [OzA_Form("IPAddress", Type = typeof(OzGPC_TextBox), Label = "IP address", Popup = "e.g. 0.0.0.0")]
        public string IPAddress { get; set; } = "0.0.0.0";

        [OzA_Form("PortNumber", Type = typeof(OzGPC_TextBox), Label = "Port")]
        public int PortNumber { get; set; } = 443;

        public override string ToString()
        {
            return IPAddress + ":" + PortNumber;
        }
    }
}

namespace Ozeki
{
    public partial class OzLocateIP_Ipapicom
    {
        /// <summary>
        /// Returns false when the HTTP request fails, the status is not "success", or the
        /// address cannot be parsed.
        /// </summary>
        public bool GetAddress(string ipv4Address, out OzAddress address)
        {
            address = null;

            if (!OzHttpClient.HttpGET(getPathAPI_ForAddress(ipv4Address), out string xmlResponse))
            {
                return false;
            }

            address = parseAddress(xmlResponse);

            return address != null;
        }
    }

    public partial class OzLocateIP_Ipstackcom
    {
        public bool GetAddress(string ipv4Address, out OzAddress address)
        {
            address = null;

            if (!OzHttpClient.HttpGET(getPathAPI_ForAddress(ipv4Address), out string xmlResponse))
            {
                return false;
            }

            address = parseAddress(xmlResponse);

            return address != null;
        }
    }
}

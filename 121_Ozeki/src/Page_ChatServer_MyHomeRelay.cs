/*
 * Builds, once in its constructor, a padded page describing how this station reaches the chat
 * network. It looks up the DNS record for "localhost@" plus the station ID. Without a record it
 * shows a single message and stops. Otherwise it adds three tables: this station's ID and number;
 * the relay's ID, endpoint and public key; and the relay station's upload server URL.
 */
namespace Ozeki
{
    public class Page_ChatServer_MyHomeRelay : OzGPC_List
    {
        public Page_ChatServer_MyHomeRelay()
        {
            this.CSS.Box.Padding = "10px";
            this.CSSUpdate();

            this.Add_Title("My home relay", "auto", "auto").Content = new OzGPC_Label("This is how I connect to the chat network");

            var dns = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + OzFeatureMyComputer.StationID, true);
            if (dns == null)
            {
                this.Add_Label("This station is not connected to the chat network.", "auto", "auto");
                // The return skips all three tables, so the page holds only the title and this
                // label.
                return;
            }

            Add(createTableMyStationInfo());
            Add(createTableRelayInfo(dns));
            Add(createTableUploadServerInfo(dns.RelayStationID));
        }

        private OzGPC createTableMyStationInfo()
        {
            // The second output of GetMyDeviceNumber is discarded; the number is shown grouped by
            // ToThousandGroups with "-" as the separator argument.
            OzP2PRemoteStationManager.Instance.GetMyDeviceNumber(out var deviceNumber, out var _);
            var nicerNumber = CyneTraStrings.ToThousandGroups(deviceNumber, "-");

            var table = new OzGPC_Table();
            table.AddItem_Label("My station ID:", "auto", "auto");
            table.AddItem_Label(OzFeatureMyComputer.StationID, "auto", "auto");
            table.AddRow();
            table.AddItem_Label("My station number:", "auto", "auto");
            table.AddItem_Label(nicerNumber, "auto", "auto");
            return table;
        }

        private OzGPC createTableRelayInfo(OzChatDNSRecord dns)
        {
            var table = new OzGPC_Table();
            table.AddItem_Label("Relay station ID:", "auto", "auto");
            table.AddItem_Label(dns.RelayStationID, "auto", "auto");
            table.AddRow();
            table.AddItem_Label("Relay endpoint:", "auto", "auto");
            table.AddItem_Label(dns.RelayEndpoint, "auto", "auto");
            table.AddRow();
            table.AddItem_Label("Relay public key:", "auto", "auto");
            table.AddItem(new OzGPC_LabelShortened_ToolTip(dns.RelayPublicKey, 12), "auto", "auto");
            return table;
        }

        /// <summary>
        /// Looks up the relay named by the DNS record among known remote stations; when it is not
        /// found, a label replaces the table.
        /// </summary>
        private OzGPC createTableUploadServerInfo(string relayID)
        {
            var station = OzP2PRemoteStationManager.Instance.FindStation(relayID);
            if (station == null)
            {
                return new OzGPC_Label("No upload server information is available");
            }

            var table = new OzGPC_Table();
            table.AddItem_Label("Upload server URL:", "auto", "auto");
            table.AddItem_Label(station.UploadServerUrl, "auto", "auto");

            return table;
        }
    }

}

using Ozeki;

namespace HardwareTester
{
    /// <summary>
    /// Custom GPC to list all serial port in the system
    /// </summary>
    public class ListAllPorts : OzGPC_List
    {
        /// <summary>
        /// Kept as a field so the click handler can clear and refill the same list that the
        /// constructor added to the page.
        /// </summary>
        private OzGPC_List portList;

        /// <summary>
        /// Listport counstructor
        /// </summary>
        public ListAllPorts()
        {
            OzGPC_Label label1 = new OzGPC_Label("<h2>List all ports</h2>");
            // Vertical orientation puts each port name on its own row.
            portList = new OzGPC_List { Orientation = OzListItemType.Vertical };

            OzGPC_Button MyButton = new OzGPC_Button("LIST");
            // The list is filled only on click, so a new page shows no ports until LIST is
            // pressed.
            MyButton.JS.OnClick += MyButton_OnClick;

            Add(label1);
            Add(MyButton);
            Add(portList);
        }

        /// <summary>
        /// Lists all port if the list button has been clicked
        /// </summary>
        private void MyButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            string[] ports = OzSerialPortList.GetPortList();

            // Old entries are removed before refilling, so repeated clicks never duplicate port
            // names. If no ports are found, the list stays empty.
            portList.Clear(false);

            foreach (string port in ports)
            {
                portList.Add(new OzGPC_Label("<h3>" + port + "</h3>"));
            }
            // One refresh after all labels are added updates the page in a single step.
            portList.Refresh();
        }

    }
}

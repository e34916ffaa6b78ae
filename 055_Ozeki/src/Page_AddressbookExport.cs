/*
 * An export page with two boxes. In the left box the user picks an address book and a format and
 * presses Export. The right box shows a grid of earlier exports that can be filtered by format.
 * The click handler passes both combo values to the export control, which runs the export and
 * records the result. Dispose unhooks the click handler before disposing that control.
 */
namespace Ozeki
{
    public class Page_AddressbookExport : OzGPC_List
    {
        private OzGPC_ComboBox4ItemManager<OzAddressBook> _cbAddressbook;
        private OzGPC_ComboBox_Enum<OzExportImportTypes> _cbFormat;
        private OzGPC_ExportAddressbook _gpcExport;

        public Page_AddressbookExport()
            : base()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "0";
            this.IsResponsive = true;

            // Panel content:
            var title = new OzGPC_SectionTitle("Export addressbook", "Please select the addressbook you wish to export and the format to use");

            var lbAddressbook = new OzGPC_Label("Addressbook:");
            _cbAddressbook = new OzGPC_ComboBox4ItemManager<OzAddressBook>(OzAddressbookManager.Instance);
            var lbFormat = new OzGPC_Label("Format:");
            _cbFormat = new OzGPC_ComboBox_Enum<OzExportImportTypes>();

            _gpcExport = new OzGPC_ExportAddressbook();
            _gpcExport.ExportButton.JS.OnClick += Export_OnClick;

         
            var exportList = new OzGPC_List();
            exportList.AddItems(title, lbAddressbook, _cbAddressbook, lbFormat, _cbFormat, _gpcExport);

            // Blue Box:
            var mainBox = new OzGPC_BlueBox();
            // Flex basis of 300px that may shrink but not grow, leaving the rest of the row to the
            // grid box.
            mainBox.CSS.Box.Flex = "0 1 300px";
            mainBox.CSSUpdate();
            mainBox.Main.Content = exportList;

            var exportedList = new OzGPC_BlueBox();
            // A grid from the manager's admin view. The combo filter matches on each record's
            // Format.
            var gpc = OzExportedAddressbookManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzExportedAddressbook>;
            gpc.FilterManager.AddComboEnumFilter<OzExportImportTypes>(x => x.Format, "Please select");
          
            exportedList.Main.Content = gpc;



            // Add items:
            this.AddItems(mainBox, exportedList);




        }

        /// <summary>
        /// The values are read at click time, so they are whatever is selected when the button is
        /// pressed.
        /// </summary>
        private void Export_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var addressbook = _cbAddressbook.Value;
            var format = _cbFormat.Value;

            _gpcExport.Export(addressbook, format);
        }

        /// <summary>
        /// Checked once without the lock and once inside it, so two concurrent calls dispose only
        /// once.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                if (_gpcExport != null)
                {
                    // unregister events:
                    if (_gpcExport.ExportButton != null && _gpcExport.ExportButton.JS != null)
                    {
                        _gpcExport.ExportButton.JS.OnClick -= Export_OnClick;
                    }
                   
                   
                    _gpcExport.Dispose();
                    _gpcExport = null;
                }

                // Important, do not forget:
                base.Dispose();
            }
        }
    }
}

/*
 * A button and progress bar that run one address book export to a file and, when it finishes,
 * record the result with the exported address book manager. The button is disabled from the start
 * of Export until the provider reports 100 progress or an exception. At that point both handlers
 * are detached from the provider.
 */
namespace Ozeki
{
    using System;

    public class OzGPC_ExportAddressbook : OzGPC_List
    {

        public OzGPC_Button ExportButton { get; private set; }

        public OzGPC_TaskProgress ProgressBar { get; private set; }

        public OzGPC_ExportAddressbook()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.IsResponsive = true;
            this.CSS.Box.Width = "100%";
            this.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            this.CSSUpdate();

            this.ExportButton = this.Add_Button("Export");
            this.ExportButton.Class = "OzBlueControlButton OzControlButton";


            this.ProgressBar = new OzGPC_TaskProgress(0);
            this.Add(this.ProgressBar, "100%", "auto");

         


        }

        /// <summary>
        /// Completion is reported through the provider's events. The catch handles exceptions
        /// thrown while setting up or starting the export, and re-enables the button there.
        /// </summary>
        public void Export(OzAddressBook addressbook, OzExportImportTypes format)
        {
            this.Disable();
            try
            {
               
                var path = OzExportedAddressbookManager.Instance.CreateFilePath(addressbook.Name, format);
                var export = new OzItemManager_ExportImprt<OzContact>().Export(format);
                export.OnExportProgress += Export_OnExportProgress;
                export.OnExceptionOccurred += Export_OnExceptionOccurred;

                export.Export((addressbook as OzItemManager<OzContact>).Select().EnumerableQuery(), path);
            }
            catch (Exception)
            {
                this.Enable();
            }
        }

        /// <summary>
        /// Each progress value moves the bar. At 100 or more, the handlers are removed, the button
        /// is re-enabled and a record is added. The record uses the path and format reported by the
        /// provider, not the path computed in Export.
        /// </summary>
        private void Export_OnExportProgress(object sender, OzExportImportArgs e)
        {
            this.ProgressBar.SetValue(e.Progress);
            if (e.Progress >= 100)
            {
                var export = sender as OzExportImport<OzContact>;
                export.OnExportProgress -= Export_OnExportProgress;
                export.OnExceptionOccurred -= Export_OnExceptionOccurred;
                Enable();

                var exportedAddressbook = new OzExportedAddressbook()
                {
                    Date = OzDateTime.Now,
                    FilePath = e.Path,
                    Format = export.Format,
                };
                OzExportedAddressbookManager.Instance.Add(exportedAddressbook);
            }
        }

        /// <summary>
        /// Unhooks both handlers and re-enables the button without adding a record.
        /// </summary>
        private void Export_OnExceptionOccurred(object sender, OzEventArgs<Exception> e)
        {
            (sender as OzExportImport<OzContact>).OnExceptionOccurred -= Export_OnExceptionOccurred;
            (sender as OzExportImport<OzContact>).OnExportProgress -= Export_OnExportProgress;
            Enable();
        }

        private void Enable()
        {
            this.ExportButton.Enabled = true;
            this.Refresh();
        }

        private void Disable()
        {
            this.ExportButton.Enabled = false;
            this.Refresh();
        }
    }
}

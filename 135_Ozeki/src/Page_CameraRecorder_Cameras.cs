/*
 * Cameras page: a full-width flex container holding an item manager view over the connection
 * manager, filtered to camera devices, with CSV and SQL export and import on its grid.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Cameras")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [OzA_Description("Manage your camera devices")]
    public class Page_CameraRecorder_Cameras : OzGPC_Container
    {

        public Page_CameraRecorder_Cameras()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Flex;
            CSSUpdate();

            var desc = OzEntityDescription.Get<OzC_Camera>();
            var export = new List<OzExportImportTypes>
            {
                OzExportImportTypes.CSV,
                OzExportImportTypes.SQL
            };
            new OzItemManagerSelection<OzC>();
            var lst = new OzGPC_ItemManagerView<OzC>(
                OzConnectionManager.Instance,
                x => x is OzC_CameraDevice,
                typeof(OzTypeSelector_C_Video),
                desc);
            // The same format list is passed as both the export set and the import set.
            lst.Grid.Model.ExportImport = new OzGPC_GridExportImport_C(export, export, lst.Grid, typeof(OzC_CameraDevice));
            Content = lst;
        }
    }
}

/*
 * Connects a grid of OzC items to export and import through the XML and JSON providers of OzC,
 * which write each item into a zip archive and can read either a zip or a single file. Import
 * works only for those two formats, while export falls back to the base class for the rest.
 */
using Ozeki.UI;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A Grid containing one parent item and all of its children items. Export Import ready.
    /// </summary>
    public class OzGPC_GridExportImport_C : OzGPC_GridExportImport<OzC>
    {
        public OzGPC_GridExportImport_C(List<OzExportImportTypes> exports, List<OzExportImportTypes> imports, OzGPC_Grid<OzC> grid, System.Type type = null) : base(exports, imports, grid, type)
        {
        }

        protected override OzExportImport<OzC> GetImportProvider(OzExportImportTypes value)
        {
            switch (value)
            {
                case OzExportImportTypes.XML:
                    return new OzExportImport_C_XML();
                case OzExportImportTypes.JSON:
                    return new OzExportImport_C_JSON();
                default:
                    // Formats other than XML and JSON get no import provider here.
                    return null;
            }
        }

        protected override string SetExtension()
        {
            // Adds .zip because the OzC XML and JSON exports produce a zip archive, and their
            // imports unpack one.
            return (base.SetExtension() + ", .zip");
        }

        protected override OzExportImport<OzC> GetExportProvider(OzExportImportTypes value)
        {
            switch (value)
            {
                case OzExportImportTypes.XML:
                    return new OzExportImport_C_XML();
                case OzExportImportTypes.JSON:
                    return new OzExportImport_C_JSON();
                default:
                    return base.GetExportProvider(value);
            }
        }
    }
}

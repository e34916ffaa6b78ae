/*
 * Offers the export formats passed to its constructor as combo box options and selects the first
 * one; the filtered option fill is overridden to do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ExportTypeCombo : OzGPC_ComboBox_Enum<OzExportImportTypes>
    {
        public OzGPC_ExportTypeCombo(List<OzExportImportTypes> types) : base("export")
        {
            AddOption(types);
            SetSelectedOption(0);
        }

        protected override void FillOptions(Expression<Func<OzExportImportTypes, bool>> filter = null)
        {
        }
    }
}

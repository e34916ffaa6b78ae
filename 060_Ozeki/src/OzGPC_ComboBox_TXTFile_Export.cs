/*
 * Combo box of OzTextFile_ExportFormat values that narrows the offered options to those listed in
 * OzTextFile_ExportProvider.ExportTypes before handing them to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ComboBox_TXTFile_Export : OzGPC_ComboBox_Enum<OzTextFile_ExportFormat>
    {
        public OzGPC_ComboBox_TXTFile_Export() : base() { }
        public OzGPC_ComboBox_TXTFile_Export(string name, OzTextFile_ExportFormat defaultValue = OzTextFile_ExportFormat.SingleRowWithDelimiters, string nullOption = null) : base(name, defaultValue, nullOption) { }

        protected override void AddOption(IEnumerable<OzTextFile_ExportFormat> options)
        {
            // A null list is passed to the base unchanged, without filtering.
            if (options == null)
            {
                base.AddOption(options);
                return;
            }

            //Only the formats supported by the export provider may remain.
            List<OzTextFile_ExportFormat> allowedOptions = options.ToList();
            // Keeps the input order and drops every format absent from ExportTypes.
            allowedOptions.RemoveAll(x => !OzTextFile_ExportProvider.ExportTypes.Contains(x));

            base.AddOption(allowedOptions);
        }
    }
}

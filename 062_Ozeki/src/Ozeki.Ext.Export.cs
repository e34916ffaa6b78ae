using Ozeki;
using System.Collections.Generic;

/// <summary>
/// Display names for each value come from the attributes; the numeric values are fixed with
/// explicit numbers and may be stored, so existing ones should not be renumbered.
/// </summary>
public enum OzTextFile_ExportFormat : int
{
    /// <summary>
    /// List
    /// </summary>
    [OzA_NiceTypeName("List")]
    List = 0,
    /// <summary>
    /// Simple
    /// </summary>
    [OzA_NiceTypeName("Simple")]
    Simple = 1,
    /// <summary>
    /// Verbose
    /// </summary>
    [OzA_NiceTypeName("Verbose")]
    Verbose = 2,
    /// <summary>
    /// CSV
    /// </summary>
    [OzA_NiceTypeName("CSV")]
    Csv = 3,
    /// <summary>
    /// XML
    /// </summary>
    [OzA_NiceTypeName("XML")]
    Xml = 4,
    /// <summary>
    /// SAP
    /// </summary>
    [OzA_NiceTypeName("SAP")]
    Sap = 5,
    /// <summary>
    /// ATF
    /// </summary>
    [OzA_NiceTypeName("ATF")]
    Atf = 6,
    /// <summary>
    /// KAL
    /// </summary>
    [OzA_NiceTypeName("KAL")]
    Kal = 7,
    /// <summary>
    /// Text
    /// </summary>
    [OzA_NiceTypeName("Text")]
    Text = 8,

    [OzA_NiceTypeName("XLSX")]
    Xlsx = 9,

    /// <summary>
    /// One file per message: the address on the first line, the text on the lines after it.
    /// </summary>
    [OzA_NiceTypeName("New line separated")]
    NewLineSeparated = 10,

    /// <summary>
    /// One row per message: the address, a delimiter (';', ',' or a tab) and the text.
    /// </summary>
    [OzA_NiceTypeName("Single row with delimiters")]
    SingleRowWithDelimiters = 11,

    /// <summary>
    /// One .sml file per message, written as the simple format is.
    /// </summary>
    [OzA_NiceTypeName("SML")]
    SML = 12,

    /// <summary>
    /// One file per message, written as the simple format is.
    /// </summary>
    [OzA_NiceTypeName("JSON simple")]
    JSON_SIMPLE = 13,
}
namespace Ozeki
{
    public class Loader_Ext_Export : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }

    /// <summary>
    /// Tells whether a setting allows export, import or both; Both is the default value zero.
    /// </summary>
    public enum OzExportImportMode : byte
    {
        /// <summary>
        /// Both
        /// </summary>
        [OzA_NiceTypeName("Both")]
        Both = 0,
        /// <summary>
        /// Only Export
        /// </summary>
        [OzA_NiceTypeName("Export")]
        Export = 1,
        /// <summary>
        /// Only import
        /// </summary>
        [OzA_NiceTypeName("Import")]
        Import = 2,
    }
    /// <summary>
    /// Identifies a file format; each exporter class returns its own value from Format.
    /// </summary>
    public enum OzExportImportTypes : byte
    {
        /// <summary>
        /// Ozeki format
        /// </summary>
        [OzA_NiceTypeName("OZEKI")]
        OZEKI = 0,
        /// <summary>
        /// Ozeki .xml format
        /// </summary>
        [OzA_NiceTypeName("XML")]
        XML = 1,
        /// <summary>
        /// Ozeki .json format
        /// </summary>
        [OzA_NiceTypeName("JSON")]
        JSON = 2,
        /// <summary>
        /// Ozeki .txt format
        /// </summary>
        [OzA_NiceTypeName("TXT")]
        TXT = 3,
        /// <summary>
        /// Ozeki .csv format
        /// </summary>
        [OzA_NiceTypeName("CSV")]
        CSV = 4,

        [OzA_NiceTypeName("XLSX")]
        XLSX = 5,
        /// <summary>
        /// Ozeki .sql format
        /// </summary>
        [OzA_NiceTypeName("SQL")]
        SQL = 6,
    }

    /// <summary>
    /// Records implementing this are notified just before and just after they are serialized for
    /// the Ozeki format.
    /// </summary>
    public interface IOzExport
    {
        /// <summary>
        /// Method to handle event before the item export event.
        /// </summary>
        void HandleExportGetReady();
        /// <summary>
        /// Method to handle the event after the item has been exported.
        /// </summary>
        void HandleExportComplete();
    }
    /// <summary>
    /// Called on a record after it has been deserialized from the Ozeki format and before it is
    /// added to the import list.
    /// </summary>
    public interface IOzImport
    {
        /// <summary>
        /// Method to handle the event after the item has been imported.
        /// </summary>
        void HandleImportComplete();
    }


    public interface IOzTextFile_Export
    {
        List<OzMessage> ImportMessages(string fileName, string defaultAddress);
        bool ExportMessage(string fileName, OzMessage env, string[] columns, out string logMessage);
    }
}

/*
 * Holds the image file names shown in the SQL address book's three help steps, one constant per
 * step.
 */
namespace Ozeki
{
    public class OzAddressbook_Database_Tutorial_Pictures
    {
        public const string SQL_CreateDatabaseConnection = "CreateDatabaseConnection.png";
        public const string SQL_Download_AddrBook_from_Database = "DownloadAddressBook.png";
        public const string SQL_ConnectionSettings = "FillConnectionSettings.png";
    }
}

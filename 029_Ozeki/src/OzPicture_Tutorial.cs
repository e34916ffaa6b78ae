/*
 * Gives the integrated help and tutorial images stable constant names, grouped by address book
 * source: combining and copying address books, Excel, LDAP, SQL, standard address books and text
 * files. The class also derives from OzIconResource and overrides its name, description, icon and
 * order with fixed values, so each instance reports the same metadata.
 */
using Ozeki;

namespace Ozeki
{
    public class OzPicture_Tutorial : OzIconResource
    {
        /// <summary>
        /// Each constant holds a bare PNG file name with no folder part.
        /// </summary>
        public const string Combine_IncludeAddrBook = "Include_AddressBooks.png";
        public const string Combine_ExcludeAddrBook = "Exclude_AddressBooks.png";
        public const string Copy_AddrBook = "Copy_AddressBook.png";
        public const string Copied_AddrBook = "Copied_AddressBook.png";

        /// <summary>
        /// The Excel group covers the save steps as well as the CSV and XLSX upload screens.
        /// </summary>
        public const string Excel_Unsaved = "UnsavedExcelDocument.png";
        public const string Excel_Modified = "ModifiedExcelDocument.png";
        public const string Excel_Save = "SavingExcelDocument.png";
        public const string Excel_Save2 = "SavingExcelDocument2.png";
        public const string Excel_Save_as_XML = "Saving_as_xml.png";
        public const string Excel_UploadCSV_file = "UploadCSV.png";
        public const string Excel_UploadXLSX_file = "UploadXLSX.png";

        public const string LDAP_general_tab = "LDAP_general_settings.png";
        public const string LDAP_mapping_tab = "LDAP_mapping.png";

        public const string SQL_CreateDatabaseConnection = "CreateDatabaseConnection.png";
        public const string SQL_Download_AddrBook_from_Database = "DownloadAddressBook.png";
        public const string SQL_ConnectionSettings = "FillConnectionSettings.png";

        public const string Standard_AddContact = "AddContact.png";
        public const string Standard_Create_AddrBook = "CreateStandardAddressBook.png";
        public const string Standard_ListContacts = "ListContacts.png";

        public const string TXT_CreateFile = "txtHelp_create_file.png";
        public const string TXT_Save = "txtHelp_save.png";
        public const string TXT_Upload_AddrBook = "txtHelp_upload.png";

        public override string GetName { get { return "Tutorials"; } }

        public override string GetDescription { get { return "Integrated Helps and Tutorials"; } }

        /// <summary>
        /// Unlike the tutorial images, the resource's own icon is an SVG file.
        /// </summary>
        public override string GetIcon { get { return "Info.svg"; } }

        /// <summary>
        /// Fixed order value of 3.
        /// </summary>
        public override int Order { get { return 3; } }
    }
}

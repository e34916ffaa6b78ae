/*
 * Holds image file name constants for the address book tutorials, grouped by the book type they
 * illustrate. The values are bare file names with no folder, and the CSV help code passes them
 * straight to OzGPC_Image. The combined and copy help panels in this code instead use
 * folder-prefixed literal paths for files with the same names.
 */
namespace Ozeki
{
    public class OzAddressbook_Tutorial_Pictures
    {
        public const string Combine_IncludeAddrBook = "Include_AddressBooks.png";
        public const string Combine_ExcludeAddrBook = "Exclude_AddressBooks.png";

        public const string Copy_AddrBook = "Copy_AddressBook.png";
        public const string Copied_AddrBook = "Copied_AddressBook.png";

        /// <summary>
        /// This group supplies the screenshots used by the CSV help panel and the CSV tutorial.
        /// </summary>
        public const string Excel_Unsaved = "UnsavedExcelDocument.png";
        public const string Excel_Modified = "ModifiedExcelDocument.png";
        public const string Excel_Save = "SavingExcelDocument.png";
        public const string Excel_Save2 = "SavingExcelDocument2.png";
        public const string Excel_Save_as_XML = "Saving_as_xml.png";
        public const string Excel_UploadCSV_file = "UploadCSV.png";
        public const string Excel_UploadXLSX_file = "UploadXLSX.png";

        public const string Standard_AddContact = "AddContact.png";
        public const string Standard_Create_AddrBook = "CreateStandardAddressBook.png";
        public const string Standard_ListContacts = "ListContacts.png";

        public const string TXT_CreateFile = "txtHelp_create_file.png";
        public const string TXT_Save = "txtHelp_save.png";
        public const string TXT_Upload_AddrBook = "txtHelp_upload.png";
    }
}

/*
 * Declares the JSON import address book, following the same pattern as the CSV one. A persisted
 * Upload field is limited by uploader and validator to the Extension constant. A relative template
 * link and an online page number are handed to OzAddressBookWithAttachment through overrides. This
 * class declares no help view of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("JSON address book", ShortName = "JSON"),
    OzA_Icon(@"OzAddressBook_JSON.svg", Mini16x16 = @"OzAddressBook_JSONMini.svg"),
    DataContract(Name = "OzAddressBook_JSON", Namespace = "Ozeki"),
    OzA_FormHeader(DescriptionLabel = "You may import address book from JSON files."),
    OzA_Description("Import your addressbook from a JSON file. Upload the file from your own machine.")]
    public class OzAddressBook_JSON : OzAddressBookWithAttachment
    {
        /// <summary>
        /// Used by the uploader's init parameters, the validator and GetExtension alike, so all
        /// three change together.
        /// </summary>
        private const String Extension = ".json";

        [DataMember,
        OzA_Form("Upload", Label = "", Type = typeof(OzGPC_UploaderWithExtension), InitParameters = new object[] { Extension }, Order = 1000, GroupBox = "JSON file upload", TabPage = "File upload"),
        OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { Extension })]
        public override string Upload { get; set; }

        protected override string GetHelpLink()
        {
            return " <a href=JSON/template.json>template.json</a>";
        }

        protected override string GetExtension()
        {
            return Extension;
        }

        /// <summary>
        /// Upload starts as an empty string rather than null.
        /// </summary>
        public OzAddressBook_JSON()
        {
            Upload = string.Empty;
        }

        protected override int GetOnlinePageNumber()
        {
            return 2912;
        }
    }
}

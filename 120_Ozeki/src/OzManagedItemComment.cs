/*
 * A data-contract entity for an attached comment, with a create date, the creating user and the
 * comment text. Its attributes drive the list columns, the form editors and the not-empty
 * validation for each field. All three fields are placed in the "Comment" group of the "General"
 * tab.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzManagedItemComment", Namespace = "Ozeki")]
    [OzA_Icon("Envelope_TypeIcon.svg")]
    [OzA_NiceTypeName("Comment")]
    [OzA_Description("Attach a comment.")]
    [OzA_FormHeader(DescriptionLabel="Edit an attached comment")]
    public class OzManagedItemComment : OzManagedItem
    {
        /// <summary>
        /// Being the only property marked OzA_ComboOption, the create date is what builds this
        /// item's label in combo boxes.
        /// </summary>
        [DataMember]
        [OzA_ComboOption]
        [
            OzA_List("Created", Type = typeof(OzGPC_DateTimeLabel))
        ]
        [
            OzA_Form("Create date", Type = typeof(OzGPC_DateTimePicker), GroupBox = "Comment",
                TabPage = "General", Description = "Information about the comment")
        ]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Declared as a string and listed and edited with text controls.
        /// </summary>
        [DataMember]
        [OzA_List("CreateUser", Type = typeof(OzGPC_LabelShortened_ToolTip))]
        [
            OzA_Form("User", Type = typeof(OzGPC_TextArea), GroupBox = "Comment", TabPage = "General")
        ]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string CreateUser { get; set; }

        /// <summary>
        /// Edited in a text area and shown shortened, with a tooltip, in lists.
        /// </summary>
        [DataMember]
        [OzA_List("Comment", Type = typeof(OzGPC_LabelShortened_ToolTip))]
        [OzA_Form("Comment", Type = typeof(OzGPC_TextArea), GroupBox = "Comment", TabPage = "General"
        )]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string Comment { get; set; }
    }
}

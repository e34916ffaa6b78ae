/*
 * Wraps one content item as a named template with a creation date and free-text comments. It is
 * serialized under the same data contract name and namespace as OzContent but derives only from
 * OzManagedItemWithName. The Name setter raises a change notification for the Name field. The form
 * edits Content through a type selector, and the list shows it through the read-only TypeAndName
 * column.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Audio files, SMS, MMS and E-mail messages")]
    [OzA_Description("In this page you may create content to be delivered. You can record or upload an audio file, or you may use the built in text to speech engine to create it. You can also compose e-mail, SMS or MMS messages. Please use the 'Create new content' button to start.")]
    [DataContract(Name = "OzContent", Namespace = "Ozeki")]
    public class OzContentTemplate : OzManagedItemWithName
    {
        [DataMember]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name",
                Type = typeof(OzGPC_TextBox),
                Order = -2,
                GroupBox = "Identification",
                TabPage = "General",
                Label = "Content name",
                Description = "Please provide a unique name for this content")]
        [OzA_ComboOption]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                CallOnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Read-only alias of Content for the list column, which renders it with
        /// OzGPC_TypeAndNameContainer; it returns null while Content is unset.
        /// </summary>
        [OzA_List("Content Name", Type = typeof(OzGPC_TypeAndNameContainer))]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public virtual OzContent TypeAndName
        {
            get { return Content; }
        }

        /// <summary>
        /// The empty Label leaves the type selector unlabelled; the chosen content object is
        /// serialized together with the template.
        /// </summary>
        [DataMember]
        [OzA_Form("Content", Label = "", Type = typeof(OzTypeSelector_Content))]
        public OzContent Content { get; set; }

        protected DateTime _createdTime;
        [DataMember]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("Creation date", Width = "150px")]
        public virtual DateTime CreatedTime
        {
            get
            {
                // An unset field holds default(DateTime), so the first read stamps the current
                // time and keeps it, and later reads return the same value.
                if (_createdTime == null || _createdTime == new DateTime())
                {
                    _createdTime = OzDateTime.Now;
                }
                return _createdTime;
            }
            set
            {
                _createdTime = value;
            }
        }

        [DataMember]
        [OzA_NiceTypeName("Comments")]
        [OzA_Form("Comments", GroupBox = "Comment", Label = "Comments", Order = 200, Type = typeof(OzGPC_TextArea), LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%; height: 8em;")]
        public virtual string Comments { get; set; }
    }
}

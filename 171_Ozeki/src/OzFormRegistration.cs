/*
 * Describes one form registered by type: its display name, the full type name it answers to, and
 * the item manager that stores submitted answers. Matches resolves user-typed form names against
 * it.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Registered form")]
    [OzA_Icon("OzP2PUserFriendship.svg")]
    [DataContract(Name = "OzFormRegistration", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Registered forms in the chat system.")]
    public class OzFormRegistration : OzManagedItemWithVisibleName
    {
        /// <summary>
        /// Not a DataMember, so it stays out of the data contract; only the type-based constructor
        /// sets it.
        /// </summary>
        public OzItemManager ItemManager;

        [DataMember]
        [OzA_List("FormType", Type = typeof(OzGPC_Label))]
        [OzA_Form("FormType", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Type", Description = "Please enter the form type", Label = "Type")]
        public string FormType { get; set; }

        /// <summary>
        /// Case-insensitive exact match on type name, display name or ID; "survey" matches a form
        /// named "Survey", but "surv" matches nothing.
        /// </summary>
        public bool Matches(String formName)
        {
            String formNameL = formName.ToLowerInvariant();
            if (this.FormType.ToLowerInvariant() == formNameL) return true;
            if (this.Name.ToLowerInvariant() == formNameL) return true;
            if (this.ID.ToLowerInvariant() == formNameL) return true;
            return false;
        }

        public OzFormRegistration() : base()
        {

        }

        public OzFormRegistration(Type t, OzItemManager itemManager)
        {
            this.Name = OzEntityDescription.Get(t).NiceTypeName;
            this.FormType = t.FullName;
            this.ItemManager = itemManager;
        }
    }
}

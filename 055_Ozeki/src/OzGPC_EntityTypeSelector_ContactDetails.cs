using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Offers the kinds of contact details (phone number, e-mail address ...) when a detail is
    /// created.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of contact detail you wish to create.")]
    public class OzGPC_EntityTypeSelector_ContactDetails : OzTypeSelectorWithIcon
    {
        /// <summary>
        /// Every kind of contact detail: the non-abstract types derived from OzContactDetail.
        /// </summary>
        public static List<Type> GetTypes()
        {
            return OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzContactDetail), true)
                .Where(t => t != typeof(OzContactDetail))
                .ToList();
        }

        protected override void RegisterChildTypes()
        {
            foreach (Type t in GetTypes())
            {
                RegisterChildEntityType(t);
            }
            base.RegisterChildTypes();
        }
    }

    /// <summary>
    /// A combo box of the kinds of contact details.
    /// </summary>
    public class OzGPC_ContactDetailTypeSelector_Combo : OzGPC_ComboBox4EntityTypeSelector
    {
        public OzGPC_ContactDetailTypeSelector_Combo()
            : base(new OzGPC_EntityTypeSelector_ContactDetails())
        {
        }
    }
}

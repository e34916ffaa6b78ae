/*
 * Describes the address book type whose contacts are edited by hand, and the help tab shown for
 * it. The class attributes supply its display name, icons, serialization contract and form header.
 * The Name override adds form, list, ordering, validation and data-member attributes and passes
 * straight through to the base property. The Help property is bound to a form tab and calls
 * GetHelpGPC on every read, so each read builds a new set of controls.
 */
using Ozeki.Ext.Business;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class is for handling shared address book data.
    /// </summary>
    [OzA_NiceTypeName("Address book", ShortName = "Standard")]
    [OzA_Icon("OzAddressBook_Standard.svg", Mini16x16 = "AddressBook_top_menu.svg")]
    [DataContract(Name = "OzAddressBook_Standard", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "The standard addressbook is used for adding, deleting and updating contacts manually through the graphical user interface.")]
    [OzA_Description("This is standard address book. You may add, remove or update contact details using the graphical user interface of this software. ")]
    public class OzAddressBook_Standard : OzAddressBook
    {
        /// <summary>
        /// The Name.
        /// </summary>
        [OzA_SQLColumn("Name", NotNull = true)]
        [OzA_NiceTypeName("Name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Address book name", GroupBox = "Identification", TabPage = "General", Description = "Please provide a unique name for this address book")]
        [OzA_List("Address book name")]
        [OzA_ComboOption()]
        [DataMember()]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            // Passes straight through to the base; the attached validator requires a non-empty
            // value.
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// The help GPC of this address book.
        /// </summary>
        /// <value>The help GPC.</value>
        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help")]
        public OzGPC Help
        {
            get
            {
                // Nothing is cached: each read builds a fresh control tree through the virtual
                // GetHelpGPC.
                return this.GetHelpGPC();
            }
        }
        public override OzGPC GetHelpGPC()
        {
            // Builds the help tab as a title, an online-help line, then three numbered steps, each
            // followed by a screenshot; the Add calls at the end, not the order of construction,
            // decide what is shown and in what order.
            OzGPC_List list = new OzGPC_List();

            OzGPC_Label label_0 = new OzGPC_Label("Adding a Standard Address book");
            // Style properties are set first and CSSUpdate is called after them on each control;
            // keep that order when adding new styles.
            label_0.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_0.CSSUpdate();
            Ozeki.OzGPC_Label label_50 = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.help.example/index.php?owpn=1508' target=_blank >Online help</a>");

            OzGPC_Label label_1 = new OzGPC_Label("STEP 1: Name your Address book");
            label_1.CSS.Text.FontSize = "16px";
            label_1.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_1.CSSUpdate();
            OzGPC_Image image_1 = new OzGPC_Image("CreateStandardAddressBook.png");
            Ozeki.OzGPC_Label label_3 = new OzGPC_Label("STEP 2: List contacts");
            label_3.CSS.Text.FontSize = "16px";
            label_3.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_3.CSSUpdate();
            OzGPC_Image image_3 = new OzGPC_Image("ListContacts.png");

            OzGPC_Label label_4 = new OzGPC_Label("STEP 3: Click 'Create new contact' and fill the form");
            label_4.CSS.Text.FontSize = "16px";
            label_4.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_4.CSSUpdate();
            OzGPC_Image image_4 = new OzGPC_Image("AddContact.png");

            // Capping the width at 100% lets each screenshot shrink to its container instead of
            // overflowing it.
            image_1.CSS.Box.MaxWidth = "100%";
            image_3.CSS.Box.MaxWidth = "100%";
            image_4.CSS.Box.MaxWidth = "100%";

            image_1.CSS.Border.Border = "1px solid #cecece";
            image_1.CSSUpdate();
            image_3.CSS.Border.Border = "1px solid #cecece";
            image_3.CSSUpdate();
            image_4.CSS.Border.Border = "1px solid #cecece";
            // Only the last image gets a bottom margin, which spaces the end of the help list.
            image_4.CSS.Box.MarginBottom = "12px";
            image_4.CSSUpdate();

            list.Add(label_0);
            list.Add(label_50);
            list.Add(label_1);
            list.Add(image_1);
            list.Add(label_3);
            list.Add(image_3);
            list.Add(label_4);
            list.Add(image_4);

            return list;
        }
    }//OzAddressBook_Standard
}//Ozeki namespace

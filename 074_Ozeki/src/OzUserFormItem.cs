/*
 * Describes one input field of a user-designed form. It holds the field's name, its labels, its
 * tab page and group box placement, its order, its input and list formats, optional CSS, up to
 * three init parameters and a default value. The attributes on each property build the editor form
 * for the item itself and split its settings between a General and an Advanced tab page. Label
 * position is stored as text and edited through an enum-typed wrapper property that converts in
 * both directions. Only Name and Value carry SQL column attributes.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Input")]
	[OzA_Icon("OzIcon_web_hosting/044-globe.svg")]
	[DataContract(Name = "OzUserFormItem", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Create an input field for your form. This field can be placed on a tab page and into a group box.")]
	public class OzUserFormItem : OzManagedItem
	{
		/// <summary>
		/// Must not be empty, and serves as the option text when items are offered in a combo box.
		/// Its list order of -1000 puts it ahead of every other list column here.
		/// </summary>
		[OzA_SQLColumn("name")]
		[DataMember]
		[OzA_ComboOption]
		[OzA_NiceTypeName("Name")]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", Description = "Please provide a unique name for your input field. This name is used to identify the input in the database", Popup = "Don't use any special characters or spaces.", GroupBox = "Identification", Order = 80)]
		[OzA_List("Name", Order = -1000)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		public string Name { get; set; }

		/// <summary>
		/// Label text shown next to the input on the designed form.
		/// </summary>
		[DataMember]
		[OzA_Form("FormLabel", Type = typeof(OzGPC_TextBox), Order = 200, Label = "Label", Below = "<i>Use _EMPTY_ for an empty label</i>", GroupBox = "Identification", TabPage = "General")]
		[OzA_List("FormLabel", Type = typeof(OzGPC_Label))]
		public string FormLabel { get; set; }

		[DataMember]
		[OzA_Form("ListLabel", Type = typeof(OzGPC_TextBox), Order = 200, Label = "Label", Below = "<i>Use _EMPTY_ for an empty label</i>", GroupBox = "Identification", TabPage = "General")]
		[OzA_List("ListLabel", Type = typeof(OzGPC_Label))]
		public string ListLabel { get; set; }

		[DataMember]
		[OzA_Form("Description", Type = typeof(OzGPC_TextArea_2Lines), Order = 90, Label = "Description", GroupBox = "Form", TabPage = "General", LabelPosition = OzA.LabelPosition.Above, Description = "Provide a description, that will appear above the input field. The length should not exceed two lines.")]
		public string Description { get; set; }

		/// <summary>
		/// Tab page and group box name together decide where the field is placed on the designed
		/// form.
		/// </summary>
		[DataMember]
		[OzA_Form("Tab", Type = typeof(OzGPC_TextBox), Order = 110, Label = "Tab page", GroupBox = "Form", TabPage = "General", Description = "Please determine the position of your input by providing a tabpage and a groupbox name.", Popup = "Common tab page names are: General, Advanced")]
		[OzA_List("Tab", Type = typeof(OzGPC_Label))]
		public string TabPage { get; set; }

		[DataMember]
		[OzA_Form("Group", Type = typeof(OzGPC_TextBox), Order = 120, Label = "Group box", GroupBox = "Form", TabPage = "General", Popup = "The group box name should be kept shore, no more then one or two words")]
		[OzA_List("Group", Type = typeof(OzGPC_Label))]
		public string GroupBox { get; set; }

		/// <summary>
		/// Items sort ascending by this value. Spacing values by 10 leaves room to insert a field
		/// between two others without renumbering.
		/// </summary>
		[DataMember]
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
		[OzA_Form("GroupBox", Type = typeof(OzGPC_NumberPickerInt), Order = 125, Label = "Order", Popup = "Enter a number to determine the order in the form.<bR><bR>It is a good practice to assign order by increments of 10. For example if you set orders like: 10,20,30 it will be easy to insert a field with an order of 15 into a form without complete reordering", GroupBox = "Form", TabPage = "General")]
		[OzA_List("Order", Type = typeof(OzGPC_Label))]
		public int Order { get; set; }

		/// <summary>
		/// The label position is held as text and defaults to "Before". It is a plain field rather
		/// than a property, and LabelPositionComboBox is the only typed access to it.
		/// </summary>
		[DataMember]
		public string LabelPosition = "Before";

		/// <summary>
		/// Holds a nice type name from the input-type combo box. When a form is generated from an
		/// item, this holds the input control's nice type name, or its class name if it has none.
		/// </summary>
		[DataMember]
		[OzA_Form("InputType", Type = typeof(OzGPC_ComboBoxInputType), Order = 130, Description = "Please select the input field format for your input.", Label = "Format", GroupBox = "Form", TabPage = "General")]
		public string InputType { get; set; }

		/// <summary>
		/// Reads and writes go through OzA's string conversions, so setting this property rewrites
		/// LabelPosition. The property has no DataMember attribute, so only the string form is
		/// serialized.
		/// </summary>
		[OzA_Form("LabelPosition", Type = typeof(OzGPC_ComboBox_Enum<OzA.LabelPosition>), Order = 210, Description = "The following details are optional. You may customize the appearance or provide additional information for the user", Label = "Label position", GroupBox = "Form labels", TabPage = "Advanced")]
		public OzA.LabelPosition LabelPositionComboBox
		{
			get
			{
				return OzA.StringToLabelPosition(LabelPosition);
			}
			set
			{
				LabelPosition = OzA.LabelPositionToString(value);
			}
		}

		[DataMember]
		[OzA_Form("AfterLabel", Type = typeof(OzGPC_TextBox), Order = 220, Label = "Label after", GroupBox = "Form labels", TabPage = "Advanced")]
		public string AfterLabel { get; set; }

		[DataMember]
		[OzA_Form("BelowLabel", Type = typeof(OzGPC_TextBox), Order = 230, Label = "Label below", GroupBox = "Form labels", TabPage = "Advanced")]
		public string BelowLabel { get; set; }

		[DataMember]
		[OzA_Form("PopupLabel", Type = typeof(OzGPC_TextArea), Order = 240, Description = "Please write useful comments to help the user provide the input you require", Label = "Popup", GroupBox = "Popup", TabPage = "Advanced", LabelPosition = OzA.LabelPosition.Above)]
		public string PopupLabel { get; set; }

		/// <summary>
		/// When true, the group box holding this field starts closed. A generated form copies this
		/// flag from the source property's GroupBoxHidden.
		/// </summary>
		[DataMember]
		[OzA_Form("GroupBoxHidden", Type = typeof(OzGPC_CheckBox), Order = 250, Label = "", Description = "Check the following checkbox if you want your group box closed by default", After = "Group box closed", GroupBoxHidden = true, GroupBox = "CSS", TabPage = "Advanced")]
		public bool GroupBoxClosed { get; set; }

		[DataMember]
		[OzA_Form("Form CSS", Type = typeof(OzGPC_TextBox), Order = 260, Label = "CSS", Description = "You may optionally provide css formatting for your input field", GroupBoxHidden = true, GroupBox = "CSS", TabPage = "Advanced")]
		public string CSS { get; set; }

		/// <summary>
		/// Controls whether the field also appears as a column in list views. A generated form sets
		/// it only when the source property has a list attribute marked visible.
		/// </summary>
		[DataMember]
		[OzA_Form("ListVisiblity", Type = typeof(OzGPC_CheckBox), Order = 300, Description = "Check the following checkbox if you wish to include this field in the list view", Label = "View in the list", GroupBox = "List", TabPage = "General")]
		public bool ListVisibility { get; set; }

		/// <summary>
		/// Chosen from the display-type combo box, which preselects "Label".
		/// </summary>
		[DataMember]
		[OzA_Form("DisplayType", Type = typeof(OzGPC_ComboBoxDisplayType), Order = 310, Description = "Please select the display format in the list.", Label = "Format", GroupBox = "List", TabPage = "General")]
		public string DisplayType { get; set; }

		/// <summary>
		/// The three InitParam slots hold, as text, the first three init parameters for the input
		/// editor, in order. Parameters beyond the third have no slot.
		/// </summary>
		[DataMember]
		[OzA_Form("InitParam1", Type = typeof(OzGPC_TextBox), Order = 410, Label = "Param1", Description = "Please provide optional init paramters for the input editor.", GroupBoxHidden = true, GroupBox = "Init parameters", TabPage = "Advanced")]
		public string InitParam1 { get; set; }

		[DataMember]
		[OzA_Form("InitParam2", Type = typeof(OzGPC_TextBox), Order = 420, Label = "Param2", GroupBox = "Init parameters", TabPage = "Advanced")]
		public string InitParam2 { get; set; }

		[DataMember]
		[OzA_Form("InitParam3", Type = typeof(OzGPC_TextBox), Order = 430, Label = "Param3", GroupBox = "Init parameters", TabPage = "Advanced")]
		public string InitParam3 { get; set; }

		/// <summary>
		/// Default value for the field. When a form is generated from an existing item, this holds
		/// the property's current value as JSON envelope text.
		/// </summary>
		[OzA_SQLColumn("value")]
		[DataMember]
		[OzA_List("Value", Order = 440)]
		[OzA_NiceTypeName("value")]
		[OzA_Form("Value", Type = typeof(OzGPC_TextBox), TabPage = "General", Description = "You may define a default value for this property", Order = 440, GroupBox = "Value")]
		public string Value { get; set; }
	}
}

/*
 * Describes a stored SMS template: a canned message text that may hold keywords between hashtags.
 * Attributes map the text to a database column, a list column and a message text editor form
 * field.
 */
using System;
using System.Runtime.Serialization;



namespace Ozeki
{
    [OzA_SQLTable("ozsmstemplate")]
    [OzA_NiceTypeName("SMS Template")]
    [OzA_Icon("smsmessenger_template.svg")]
    [OzA_Description("An SMS template can be used as a canned message. It's contents can be loaded into the SMS composer.")]
	[DataContract(Name = "OzSMSTemplate", Namespace = "Ozeki")]
	public class OzSMSTemplate : OzManagedItem
	{
        [OzA_SQLColumn("TemplateText", DataType = OzDataType.Varchar255)]
        [DataMember]
        [OzA_List("TemplateText")]
        [OzA_Form
        (
        "TemplateText",
        Type = typeof(OzGPC_SMSE_MessageText),
        GroupBox = "Template",
        TabPage = "General",
        Label = "Template text",
        LabelPosition = OzA.LabelPosition.Before,
        Description = "Please write the SMS template. You may include keywords surrounded by hashtags. e.g. #FIRSTNAME#"
        )]
        public string Text { get; set; }


        public OzSMSTemplate()
        {
        
        }
	}
}

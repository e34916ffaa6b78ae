/*
 * Describes a stored sender ID, the value offered as an SMS sender address, with attributes that
 * map it to a database column, a list column and a text box form field.
 */
using System;
using System.Runtime.Serialization;



namespace Ozeki
{
    [OzA_SQLTable("ozsenderid")]
    [OzA_NiceTypeName("Sender ID")]
    [OzA_Icon("smsmessenger_senderid.svg")]
    [OzA_Description("The Sender ID is the phone number that the SMS recipients see as sender adddress when they receive an SMS.")]
	[DataContract(Name = "OzSMSSenderID", Namespace = "Ozeki")]
	public class OzSMSSenderID : OzManagedItem
	{
        [OzA_SQLColumn("SenderID", DataType = OzDataType.Varchar255)]
        [DataMember]
        [OzA_List("SenderID")]
        [OzA_Form
        (
        "SenderID",
        Type = typeof(OzGPC_TextBox),
        GroupBox = "Sender ID",
        TabPage = "General",
        Label = "Sender ID",
        LabelPosition = OzA.LabelPosition.Above,
        Description = "Please specify the Sender ID. The max length is 11 characters. You can use numbers or alphanumeric characters"
        )]
        public string SenderID { get; set; }


        public OzSMSSenderID()
        {
        }

        /// <summary>
        /// Sets SenderID directly; the parameterless constructor leaves it null.
        /// </summary>
        public OzSMSSenderID(string nubmer)
        {
            this.SenderID = nubmer;
        }
	}
}

/*
 * Holds a person's name, e-mail and mobile number as a managed item. Its attributes map each
 * property to a column of the ozpersonaldetails table, mark it for data-contract serialization,
 * and set its labels and order in forms, lists and detail tables. Apart from ToString, the class
 * has no logic of its own.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_SQLTable("ozpersonaldetails")]
	[DataContract(Name = "OzPersonalDetails", Namespace = "Ozeki")]
	public class OzPersonalDetails : OzManagedItem
	{
		/// <summary>
		/// Form Order 0 puts the name first; the subclass's Password, at Order 3, falls between
		/// Email (2) and phone (6).
		/// </summary>
		[OzA_SQLColumn("fullname", OzDataType.Varchar40)]
		[DataMember]
		[OzA_Merge(Type = OzA_Merge.MergeType.Include)]
		[OzA_NiceTypeName("Name")]
		[OzA_Form("FullName", Label="Name", Order=0, Type=typeof(OzGPC_TextBox), InitParameters=new object[]{"", "John Smith"}, TabPage="General", GroupBox="Your name", LabelPosition=OzA.LabelPosition.Above, CSSStyle="width: 100%; font-size:21px", Description = "Please enter your full name")]
		[OzA_Details_ControlTable("FullName", Name="Full name", Section="Connection", Order=0)]
		[OzA_List("FullName", Name="Full name", Order=0)]
		public string FullName { get; set; }

		/// <summary>
		/// Email is the only one of the three properties marked Exclude for merging and tagged as a
		/// combo option.
		/// </summary>
		[OzA_SQLColumn("email", OzDataType.Varchar40)]
		[DataMember]
		[OzA_ComboOption]
		[OzA_Merge(Type = OzA_Merge.MergeType.Exclude)]
		[OzA_List("Email", Type=typeof(OzGPC_MailTo))]
		[OzA_Form("Email", Type=typeof(OzGPC_EmailBox), Label="Email", TabPage="General", GroupBox="Login and security", Order=2, Description = "Please enter your e-mail and pick a strong password. Your e-mail address will be your login name.", LabelPosition=OzA.LabelPosition.Above, CSSStyle="width: 100%; font-size:21px")]
		[OzA_Details_ControlTable("Email", Section="Connection", Order=12)]
		public string Email { get; set; }

		[OzA_SQLColumn("phonenumber", OzDataType.Varchar255)]
		[DataMember]
		[OzA_Merge(Type = OzA_Merge.MergeType.Concatenate)]
		[OzA_Details_ControlTable("Tel", Type=typeof(OzGPC_Label_PhoneNumber), Section="Connection", Order=11)]
		[OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
		[OzA_List("Tel", Type = typeof(OzGPC_Label_PhoneNumber))]
		[OzA_Form("Tel", Type = typeof(OzGPC_PhoneNumberEditor), Label = "Mobile phone", GroupBox = "Mobile phone", Order = 6, TabPage = "General", LabelPosition = OzA.LabelPosition.Above, CSSStyle = "max-width: 100%; width: 100%; font-size:21px", Description = "Enter your mobile number for password recovery")]
		public string PhoneNumber { get; set; }

		/// <summary>
		/// Returns Email as it is, so an item with no e-mail set gives null.
		/// </summary>
		public override string ToString()
		{
			return this.Email;
		}

	}
}

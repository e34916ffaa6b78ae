/*
 * Declares the phone number detail of a contact. The number in DataValue is mapped to the Value
 * column of the Phone table. It is edited with OzGPC_PhoneNumberEditor, paired with
 * OzValidator_PhoneNumberEditor, and shown in lists with OzGPC_Label_PhoneNumber instead of the
 * plain defaults other details use.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_PhoneNumber",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_PhoneNumber.svg")]
    [OzA_NiceTypeName("Phone")]
    [OzA_SQLTable(Name)]
    [OzA_FormHeader(
		DescriptionLabel = "Here you can add as many phone numbers to the contact as you wish. The capability of reaching a person on multiple numbers can give you a bigger guarantee that you will reach him or her on phone.")]
    public class OzContactDetail_PhoneNumber : OzContactDetail
    {
        /// <summary>
        /// Table name constant, called Name as in the e-mail detail.
        /// </summary>
        public const string Name = "Phone";

        public OzContactDetail_PhoneNumber()
        {
        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
        [OzA_Form("Phone", GroupBox = "Detail", Type = typeof(OzGPC_PhoneNumberEditor), Label = "Phone number", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Phone", Type = typeof(OzGPC_Label_PhoneNumber))]
        override public string DataValue{get; set;}
    }

}

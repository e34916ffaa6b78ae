/*
 * Declares the e-mail address detail of a contact. The address in DataValue is mapped to the Value
 * column of the table named by the Name constant, and an attribute ties it to
 * OzValidator_EmailAddress.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_EmailAddress",Namespace="Ozeki")]
    [OzA_Icon("OzEmailClient.svg")]
    [OzA_NiceTypeName("Email")]
    [OzA_FormHeader(
		DescriptionLabel = "Here you can add as many e-mail addresses to the contact as you wish. The capability of reaching your contact on multiple e-mail addresses can give you a bigger guarantee that he or she will read it.")]
    [OzA_SQLTable(Name)]
    public class OzContactDetail_EmailAddress : OzContactDetail
    {
        /// <summary>
        /// Table name for OzA_SQLTable. This constant is called Name, where most sibling details
        /// call theirs SQLName.
        /// </summary>
        public const string Name = "Email";

        public OzContactDetail_EmailAddress()
        {
        }

        /// <summary>
        /// Only this DataMember is written by DataContractSerializer, so any extra field added here
        /// must also be marked to be kept.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Email", GroupBox = "Detail", Label = "Email", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Email")]
        [OzA_Validator(typeof(OzValidator_EmailAddress))]
        override public string DataValue{get; set;}
    }

}

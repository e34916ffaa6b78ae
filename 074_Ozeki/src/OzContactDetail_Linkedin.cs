/*
 * Declares the LinkedIn detail of a contact. DataValue holds a profile URL, is mapped to the Value
 * column of the LinkedIn table and is tied to OzValidator_HttpURL, like the other URL-based
 * details. Attributes supply its icon, form field and list column.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Linkedin",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Linkedin.svg")]
    [OzA_NiceTypeName("LinkedIn")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(DescriptionLabel="Here you can add the LinkedIn URL of the contact. This URL will lead you to the person's LinkedIn profile.")]
    public class OzContactDetail_Linkedin : OzContactDetail
    {
        public const string SQLName = "LinkedIn";

        public OzContactDetail_Linkedin()
        {
        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Linkedin URL", GroupBox = "Detail", Label = "Linkedin URL", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Linkedin URL")]
        [OzA_Validator(typeof(OzValidator_HttpURL))]
        override public string DataValue{get; set;}
    }

}

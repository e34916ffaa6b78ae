/*
 * Declares the Facebook detail of a contact. DataValue holds a profile URL, is mapped to the Value
 * column of the Facebook table and is tied to OzValidator_HttpURL. The LinkedIn, Twitter and
 * Webpage details use the same validator. DataContract and DataMember give its serialized shape.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Facebook",Namespace="Ozeki")]
    [OzA_Icon("facebook.svg")]
    [OzA_NiceTypeName("Facebook")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(DescriptionLabel="Here you can add the facebook URL of the contact. This URL will lead you to the person's facebook page.")]
    public class OzContactDetail_Facebook : OzContactDetail 
    {
        public const string SQLName = "Facebook";

        public OzContactDetail_Facebook()
        {
        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Facebook URL", GroupBox = "Detail", Label = "Facebook URL", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Facebook URL")]
        [OzA_Validator(typeof(OzValidator_HttpURL))]
        override public string DataValue{get; set;}

    }

}

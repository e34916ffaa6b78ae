/*
 * Declares the Twitter detail of a contact. DataValue holds a profile URL, is mapped to the Value
 * column of the Twitter table and is tied to OzValidator_HttpURL. Attributes give its icon, form
 * field, list column and header text.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Twitter",Namespace="Ozeki")]
    [OzA_Icon("OzConnection_Twitter.svg")]
    [OzA_NiceTypeName("Twitter")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(DescriptionLabel="With twitter you can tweet to a person or read tweets. In the form below you can add the Twitter URL of the contact. This URL will lead you to the person's Twitter profile so you can follow him or her.")]
    public class OzContactDetail_Twitter : OzContactDetail
    {
        public const string SQLName = "Twitter";

        public OzContactDetail_Twitter()
        {
        }

        /// <summary>
        /// The form and list labels both read Twitter URL. The validator attribute applies to the
        /// same value that is mapped to Value.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Twitter URL", GroupBox = "Detail", Label = "Twitter URL", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Twitter URL")]
        [OzA_Validator(typeof(OzValidator_HttpURL))]
        override public string DataValue{get; set;}
    }

}

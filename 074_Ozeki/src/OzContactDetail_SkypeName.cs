/*
 * Declares the Skype name detail of a contact. The name in DataValue is mapped to the Value column
 * of the Skype table, with form, list, icon and header metadata. Unlike the URL details, it
 * attaches no validator, so any text is accepted by this declaration.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_SkypeName",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_SkypeName.svg")]
    [OzA_NiceTypeName("Skype")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(DescriptionLabel="Here you can add the Skype name of the contact. By knowing the person's skype name you can chat or videochat with him or her.")]
    public class OzContactDetail_SkypeName : OzContactDetail
    {
        public const string SQLName = "Skype";

        public OzContactDetail_SkypeName()
        {
        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Skype name" , GroupBox = "Detail", Label = "Skype name", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Skype name")]
        override public string DataValue{get; set;}
    }

}

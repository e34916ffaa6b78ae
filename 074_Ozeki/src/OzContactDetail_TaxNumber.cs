/*
 * Declares a tax number detail of a contact. DataValue is a plain string with form, list and icon
 * metadata. It has no OzA_SQLTable or OzA_SQLColumn attribute and no validator, so its format is
 * not checked here.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Tax Number")]
    [DataContract(Name="OzContactDetail_TaxNumber",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.png")]
    public class OzContactDetail_TaxNumber : OzContactDetail
    {
        public OzContactDetail_TaxNumber()
        {
        }

        [DataMember]
        [OzA_Form("TaxNumber", GroupBox = "Detail", Label = "Tax Number", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("TaxNumber")]
        override public string DataValue{get; set;}
    }

}

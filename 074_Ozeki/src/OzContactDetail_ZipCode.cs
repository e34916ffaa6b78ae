/*
 * Declares a zip code detail of a contact. DataValue is a plain string with form, list and icon
 * metadata. It has no OzA_SQLTable or OzA_SQLColumn attribute and no validator, so its format is
 * not checked here.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Zip Code")]
    [DataContract(Name="OzContactDetail_ZipCode",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.png")]
    public class OzContactDetail_ZipCode : OzContactDetail
    {
        public OzContactDetail_ZipCode()
        {
        }

        [DataMember]
        [OzA_Form("ZipCode", GroupBox = "Detail",Label = "Zip Code", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("ZipCode")]
        override public string DataValue{get; set;}
    }
}

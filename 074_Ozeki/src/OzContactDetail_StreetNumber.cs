/*
 * Declares a street number detail of a contact. DataValue is a plain string with form, list and
 * icon metadata. It has no OzA_SQLTable or OzA_SQLColumn attribute and no validator, so digits are
 * not enforced here.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Street Number")]
    [DataContract(Name="OzContactDetail_StreetNumber",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.png")]
    public class OzContactDetail_StreetNumber : OzContactDetail 
    {
        public OzContactDetail_StreetNumber ()
        {
        }

        [DataMember]
        [OzA_Form("StreetNumber", GroupBox = "Detail", Label = "Street Number", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("StreetNumber")]
        override public string DataValue{get; set;}
    }
}

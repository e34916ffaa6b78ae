/*
 * Declares a stair-way detail of a contact that carries only serialization, form, list and icon
 * metadata. Unlike the table-backed details, it has no OzA_SQLTable or OzA_SQLColumn attribute and
 * no SQL name constant.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Stair Way")]
    [DataContract(Name="OzContactDetail_StairWay",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.png")]
    public class OzContactDetail_StairWay : OzContactDetail 
    {
        public OzContactDetail_StairWay()
        {
        }

        [DataMember]
        [OzA_Form("StairWay", GroupBox = "Detail", Label = "Stair Way", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("StairWay")]
        override public string DataValue{get; set;}
    }
}

/*
 * Declares a state detail of a contact with serialization, form, list and icon metadata only. It
 * has no OzA_SQLTable, OzA_SQLColumn or validator attribute.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("State")]
    [DataContract(Name="OzContactDetail_State",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.png")]
    public class OzContactDetail_State : OzContactDetail
    {
        public OzContactDetail_State()
        {
        }

        [DataMember]
        [OzA_Form("State", GroupBox = "Detail", Label = "State", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("State")]
        override public string DataValue{get; set;}
    }
}

/*
 * Declares a free-form contact detail made of two serialized parts: Name, edited as the keyword,
 * and DataValue, edited as the value. Neither property carries OzA_SQLColumn.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Other")]
    [DataContract(Name="OzContactDetail_Other",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Other.svg")]
    [OzA_SQLTable(SQLName)]
    public class OzContactDetail_Other : OzContactDetail
    {
        public const string SQLName = "Other";

        public OzContactDetail_Other()
        {
        }


        [DataMember]
        [OzA_Form("Keyword", GroupBox = "Detail", Label = "Keyword", LabelPosition = OzA.LabelPosition.After)]
        public string Name { get; set; }

        /// <summary>
        /// Read-only and recomputed from Name on every read, so it has no DataMember of its own. It
        /// is the property this detail attaches its ascending order attribute and keyword list
        /// column to.
        /// </summary>
        [OzA_Order(Direction=OzOrderDirection.Ascending)]
        [OzA_List("Keyword")]
        public override string Keyword
        {
            get
            {
                return this.Name;
            }
        }

        [DataMember]
        [OzA_Form("Description", GroupBox = "Detail", Label = "Value", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Description")]
        override public string DataValue{get; set;}
    }

}

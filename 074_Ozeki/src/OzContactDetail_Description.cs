/*
 * Declares the free-text description detail of a contact. Its text lives in DataValue and is
 * mapped to the Value column of the table named by SQLName. Attributes supply the form field, list
 * column, icon and header text. DataMember marks DataValue for DataContractSerializer, and the
 * contract name and namespace fix its serialized identity, so renaming them breaks reading data
 * written earlier.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Description",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Description.svg")]
    [OzA_NiceTypeName("Description")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(
		DescriptionLabel = "Here you can add as many descriptions to the contact as you would like to add. Describing your contact is always useful. It helps others to know more about the person.")]
    public class OzContactDetail_Description : OzContactDetail
    {
        /// <summary>
        /// Passed to OzA_SQLTable, so changing it changes the table this detail maps to.
        /// </summary>
        public const string SQLName = "Description";

        public OzContactDetail_Description()
        {

        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Description", GroupBox = "Detail", Label = "Description", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Description")]
        override public string DataValue{get; set;}

    }

}

/*
 * Declares the name detail of a contact. The name text in DataValue is mapped to the Value column
 * of the table named by the Name constant, with form and list metadata attached. No validator or
 * icon attribute is attached.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Name",Namespace="Ozeki")]
    [OzA_SQLTable(Name)]
    [OzA_NiceTypeName("Name")]
    [OzA_FormHeader(
		DescriptionLabel = "Here you can add as many descriptions to the contact as you would like to add. Describing your contact is always useful. It helps others to know more about the person.")]
    public class OzContactDetail_Name : OzContactDetail 
    {
        /// <summary>
        /// Table name passed to OzA_SQLTable.
        /// </summary>
        public const string Name = "Name";

        public OzContactDetail_Name()
        {
        }

        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Name", GroupBox = "Detail", Label = "Name", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Name")]
        override public string DataValue{get; set;}


    }

}

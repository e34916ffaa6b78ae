/*
 * Declares the webpage detail of a contact. DataValue holds a site URL, is mapped to the Value
 * column of the Webpage table and is tied to OzValidator_HttpURL. Its form attribute also sets a
 * Below text with a sample URL.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_Webpage",Namespace="Ozeki")]
    [OzA_Icon("OzContactDetail_Webpage.svg")]
    [OzA_NiceTypeName("Webpage")]
    [OzA_SQLTable(SQLName)]
    [OzA_FormHeader(DescriptionLabel="Here you can add the website of the contact. You can add multiple webpage URLs belonging to him or her.")]
    public class OzContactDetail_Webpage : OzContactDetail
    {
        public const string SQLName = "Webpage";

        public OzContactDetail_Webpage()
        {
        }

        /// <summary>
        /// Serialized through DataMember. This is the only value of this detail kept by
        /// DataContractSerializer.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Webpage URL", GroupBox = "Detail", Label = "Webpage URL", LabelPosition = Ozeki.OzA.LabelPosition.After, 
                  Below="e.g.: http://www.samplecompany.example")]
        [OzA_List("Webpage URL")]
        [OzA_Validator(typeof(OzValidator_HttpURL))]
        override public string DataValue{get; set;}
    }
}

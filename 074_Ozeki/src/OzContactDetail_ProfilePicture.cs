/*
 * Declares the profile picture detail of a contact. It is mapped to the Value column of the
 * ProfilePicture table and given form, list and icon metadata.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name="OzContactDetail_ProfilePicture",Namespace="Ozeki")]
    [OzA_Icon("User_TypeIcon.svg")]
    [OzA_SQLTable(SQLName)]
    [OzA_NiceTypeName("ProfilePicture")]
    [OzA_FormHeader(DescriptionLabel="Here you can add the profile picture of the contact.")] 
    public class OzContactDetail_ProfilePicture : OzContactDetail 
    {
        public const string SQLName = "ProfilePicture";

        public OzContactDetail_ProfilePicture()
        {

        }

        /// <summary>
        /// A string, so the picture is kept as text in the Value column. No validator is attached
        /// to check its content.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("Value")]
        [OzA_Form("Profile picture", GroupBox = "Detail", Label = "Profile picture", LabelPosition = OzA.LabelPosition.After)]
        [OzA_List("Profile picture")]
        override public string DataValue{get; set;}
    }

}

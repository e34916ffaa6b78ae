/*
 * Declares the group detail of a contact. The group text in DataValue is mapped to the Value
 * column and shown on the form with OzGPC_Label rather than a default editor. It carries no
 * OzA_List attribute. Keyword is derived from Name.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
        [Serializable]
        [DataContract(Name="OzContactDetail_Group",Namespace="Ozeki")]
        [OzA_NiceTypeName("Group")]
        [OzA_SQLTable(SQLName)]
        [OzA_FormHeader(DescriptionLabel="Here you can see this contact's group.")]
	public class OzContactDetail_Group : OzContactDetail 
        {
            public const string SQLName = "Group";

            public OzContactDetail_Group()
            {
            }

            /// <summary>
            /// Not a DataMember, so DataContractSerializer leaves it out. After such a round trip
            /// it stays null, and Keyword with it, until it is set again.
            /// </summary>
            public string Name { get; set; }
            
            public override string Keyword
            {
                get
                {
                    return this.Name;
                }
            }

            [DataMember]
            [OzA_SQLColumn("Value")]
            [OzA_Form("Group", GroupBox = "Detail", Type = typeof(OzGPC_Label), Label = "Group", LabelPosition = OzA.LabelPosition.After)]
            override public string DataValue{get; set;}
        }
        
}

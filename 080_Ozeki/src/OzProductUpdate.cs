/*
 * Holds one product update record, made up of the part's name and version, a creation time and a
 * URL, each marked for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The Product Update is a program that includes the new stable version of the system
    /// with all enhancements and bug fixes.
    /// </summary>
    [DataContract(Name = "OzProductUpdate", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Update", ShortName = "Update")]
    [OzA_Icon("layers-image.svg")]
    [OzA_Description("Products updates install new features and fix bugs.")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Preview)]
    public class OzProductUpdate : OzManagedItemWithVisibleName
    {
        [DataMember, OzA_List("Part name and version"), OzA_Form("Part name and version")]
        public string NamePlusVersion { get; set; } 

        [DataMember, OzA_List("Create date")]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public string URL;
        
        public OzProductUpdate()
        {
            // The creation time is stamped here. A data-contract deserializer does not run
            // constructors, so a loaded record keeps its stored date.
            CreateDate = OzDateTime.Now;
        }

    }
}

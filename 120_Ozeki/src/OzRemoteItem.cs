/*
 * A database record describing an item held on a remote station: the station, the item manager,
 * the item's type and ID, its serialized data, and its creation and retrieval times. Each property
 * maps to a column through OzA_SQLColumn. ToString joins the station, type and ID for display.
 */
#region

using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace Ozeki
{
    [OzA_SQLTable("ozremoteitem")]
    [OzA_NiceTypeName("Remote item", ShortName = "Remote")]
    [DataContract(Name = "OzRemoteItem", Namespace = "Ozeki")]
    public class OzRemoteItem : OzManagedItem
    {
        [DataMember]
        [OzA_SQLColumn("stationid", DataType = OzDataType.Varchar255)]
        [OzA_List("Station ID")]
        public string StationID { get; set; }

        [DataMember]
        [OzA_SQLColumn("itemmanagerid", DataType = OzDataType.Varchar255)]
        [OzA_List("Item manager id")]
        public string ItemManagerID { get; set; }

        /// <summary>
        /// The item's type and ID are kept as plain strings, capped by their Varchar255 columns.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("itemtype", DataType = OzDataType.Varchar255)]
        [OzA_List("Item type")]
        public string SerializedItemType { get; set; }

        [DataMember]
        [OzA_SQLColumn("itemid", DataType = OzDataType.Varchar255)]
        [OzA_List("Item ID")]
        public string SerializedItemID { get; set; }

        /// <summary>
        /// Stored as Text rather than Varchar255 and left out of the list columns.
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("itemdata", DataType = OzDataType.Text)]
        public string SerializedItemData { get; set; }

        [DataMember]
        [OzA_List("Create Date")]
        [OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime DateCreate { get; set; }

        [DataMember]
        [OzA_List("Create Date")]
        [OzA_SQLColumn("dateretrieved", DataType = OzDataType.DateTime)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime DateRetrieved { get; set; }

        /// <summary>
        /// Null parts join as empty strings, e.g. "st1 Foo 42", or "  42" with no station and no
        /// type.
        /// </summary>
        public override string ToString()
        {
            return StationID + " " + SerializedItemType + " " + SerializedItemID;
        }
    }
}

/*
 * A power that holds a free-text comment, stored in the "comment" column, edited in a text area on
 * the "Comment" tab, and shown in lists. With EmitDefaultValue false, a null comment is left out
 * of the serialized data contract output.
 */
using System;
using Ozeki;

namespace Ozeki {
    [OzA_Icon("events.svg")]
    [OzA_NiceTypeName("Power comment", Plural = "Comment", ShortName = "Comment")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerEntityComment", Namespace = "Ozeki")]
    public class OzPowerEntityComment : OzPower {

        [OzA_SQLColumn("comment")]
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        [OzA_Form("Comment", Type = typeof(OzGPC_TextArea), GroupBox = "Comment", TabPage = "Comment", Label = "Comment",
          Description = "You may write a comment, that give you more information.", LabelPosition = OzA.LabelPosition.Above)]
        [OzA_List("Comment")]
        public string Comment { get; set; }

    }
}

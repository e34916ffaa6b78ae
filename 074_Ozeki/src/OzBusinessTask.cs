/*
 * Base for a concrete step of a running business procedure. It records the ID of its procedure,
 * set by CreateBusinessProcedureInstance, and shows its nice type name and its ToString text as
 * list columns.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Ozeki
{
    [OzA_NiceTypeName("Business task")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask")]
    public class OzBusinessTask : OzTask
    {
        [DataMember]
        public String BusinessProcedureID;
        #region TypeName
        [OzA_List("Task type")]
        public string TypeName => EntityDescription.NiceTypeName;
        #endregion
        #region Hint
        [OzA_List("Task hint")]
        public string Hint => ToString();
        #endregion
    }
}

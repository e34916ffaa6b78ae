/*
 * Task type shown as Step. It only adds a DataType field and overrides neither CreateTask nor
 * TaskExecutionMode.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Step")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_SelectItemType")]
    public class OzBusinessTaskType_SelectItemType : OzBusinessTaskType
    {
        public Type DataType;

    }
}

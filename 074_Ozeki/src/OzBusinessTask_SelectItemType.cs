/*
 * Runnable task shown as Step; it only adds a DataType field and keeps the base execution.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Step")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask_SelectItemType")]
    public class OzBusinessTask_SelectItemType : OzBusinessTask
    {
        public Type DataType;

    }
}

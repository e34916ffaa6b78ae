/*
 * Task type for storing data, with a DataType field. Its TaskExecutionMode override returns Done,
 * the same value the base method returns.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Store data")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("Store data")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_StoreData")]
    public class OzBusinessTaskType_StoreData : OzBusinessTaskType
    {
        public Type DataType;

        #region TaskExecutionMode
        public override OzTaskExecutionMode TaskExecutionMode()
        {
            return OzTaskExecutionMode.Done;
        }
        #endregion
    }
}

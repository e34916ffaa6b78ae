/*
 * Runnable store-data task whose DoExecute returns Done at once without calling the base; its data
 * contract name is OzTask_StoreData.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Store data")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("Store data")]
    [DataContract(Namespace = "Ozeki", Name = "OzTask_StoreData")]
    public class OzBusinessTask_StoreData : OzBusinessTask
    {
        public Type DataType;

        protected override OzTaskExecutionMode DoExecute()
        {
            return OzTaskExecutionMode.Done;
        }
    }
}

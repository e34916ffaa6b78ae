using System;

namespace Ozeki
{
    /// <summary>
    /// Application instance that belongs to one connection; the task bar shows it with a
    /// connection button.
    /// </summary>
    [Serializable]
    public class OzApplicationInstance_Connection : OzApplicationInstance
    {
        public override OzApplicationInstanceType InstanceType
        {
            get { return OzApplicationInstanceType.Connection; }
        }
    }
}

using System;

namespace Ozeki
{
    /// <summary>
    /// A named hook a power registers on a connection's messaging: Func sees each delivery task
    /// and returns true when it takes the task over; Name tells in the logs who took it.
    /// </summary>
    public class OzMessageInterceptor
    {
        public string Name;
        public Func<OzMessageDeliveryTask, bool> Func;

        public OzMessageInterceptor(string name, Func<OzMessageDeliveryTask, bool> func)
        {
            Name = name;
            Func = func;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

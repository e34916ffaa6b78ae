using System;
using Ozeki.Ext.HW;

namespace Ozeki
{
    /// <summary>
    /// Base for the serial port a Lego connection talks to the brick through: the port settings
    /// and the port of a name. Platform code sets the shared instance; without one it is null.
    /// </summary>
    public abstract class OzLegoSerialFactory
    {
        public abstract OzConf_P GetConfig();

        public abstract OzP GetPortByName(string portName);

        public static OzLegoSerialFactory Instance { get; private set; }

        public static void SetInstance(OzLegoSerialFactory instance)
        {
            Instance = instance;
        }
    }
}

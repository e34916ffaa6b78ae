/*
 * .NET serial-port factory for the brick. The port configuration is set to 57600 baud with the
 * slow-modem and communication-logging options on. On Windows it looks up an existing port by name
 * and returns null if there is none. On other systems it calls AddOrFindPort, and the "as" cast
 * returns null if the result is not an OzP.
 */
using System.Linq;
using Ozeki.Ext.HW;

namespace Ozeki
{
    public class OzLegoSerialFactory_DotNet : OzLegoSerialFactory
    {
        public override OzConf_P GetConfig()
        {
            var config = OzConfigOfSerialPortFactory.CreateConfig();
            config.BaudRate = 57600;
            config.SlowModem = true;
            config.CanLogCommunication = true;
            return config;
        }

        public override OzP GetPortByName(string portName)
        {
            OzP port = null;
            if (CommonOS.Os == OsType.Win)
            {
                port = OzPortManager.Instance.FirstOrDefault(x => x.Name == portName);
            }
            else
            {

                port = OzPortManager.Instance.AddOrFindPort(portName) as OzP;
            }
            return port;
        }
    }
}

using NAudio.Wave;
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ComboBox_Mics : OzGPC_ComboBox<string>
    {
        public static List<OzGPC_Option> GetAvailableMics()
        {
            List<OzGPC_Option> options = new List<OzGPC_Option>();

            // Device IDs run from 0 to DeviceCount-1. Each option uses the product name as both
            // value and label, so the stored choice is a name, not an index.
#if WINMM
            for (int deviceID = 0; deviceID < WaveIn.DeviceCount; deviceID++)
            {
                var deviceInfo = WaveIn.GetCapabilities(deviceID);
                var name = deviceInfo.ProductName;
                var opt = new OzGPC_Option(name, name);
                options.Add(opt);
            }
#endif

            return options;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Options are rebuilt on every render so newly attached microphones appear.
            refreshOptions();
            base.IndexB(r);
        }

        private void refreshOptions()
        {
            Options.Clear();
            Options = GetAvailableMics();
        }
    }
}

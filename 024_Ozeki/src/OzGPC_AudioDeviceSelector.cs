using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki
{
    /// <summary>
    /// Lists the sound cards' outputs (speakers) by device ID, labelled with their product names.
    /// </summary>
    public class OzGPC_AudioDeviceSelector : OzGPC_ComboBox<string>
    {
        public static List<OzGPC_Option> GetAvailableSpeakers()
        {
            List<OzGPC_Option> options = new List<OzGPC_Option>();
            foreach (AudioDeviceInfo device in Speaker.GetDevices())
            {
                options.Add(new OzGPC_Option(device.ProductName, device.DeviceID));
            }
            return options;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            Options.Clear();
            Options = GetAvailableSpeakers();
            base.IndexB(r);
        }
    }
}

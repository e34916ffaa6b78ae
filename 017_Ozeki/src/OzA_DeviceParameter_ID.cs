/*
 * Fixed table row that documents the "id" parameter, with all four columns set in the constructor
 * so every instance holds the same text.
 */
namespace Ozeki
{
    using System;
    using Ozeki;

    public class OzA_DeviceParameter_ID  : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_ID()
        {
            this.Parameter = "id";
            this.Type = "String";
            this.Value = "6 characters (numbers, uppercase and lowercase characters)";
            this.Functionality = "Identifies the device. The ID stays constant during communication unless Ozeki ID Manager is used.";
        }
    }
}

/*
 * Subclasses of OzA_DeviceParameter whose constructors fill the four descriptive fields Parameter,
 * Type, Value and Functionality with fixed text. A device command can then be documented with one
 * short attribute instead of four named settings. OzDeviceSerialPolling uses the two-argument C
 * form beside a plain OzA_DeviceParameter that sets each field by name.
 */
using System;


namespace Ozeki
{
    public class OzA_DeviceParameter_C : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_C(string value)
        {
            Parameter       = "c";                                  
            Type            = "String";                             
            Value           = value;                                
            Functionality   = "Identifies the command.";            
        }

        /// <summary>
        /// Overload for commands whose description differs from the generic one. The key stays "c",
        /// so a command entry and its response entry differ only in Value and Functionality text.
        /// </summary>
        public OzA_DeviceParameter_C(string value, string functionality)
        {
            Parameter       = "c";
            Type            = "String";
            Value           = value;
            Functionality   = functionality;
        }
    }

    public class OzA_DeviceParameter_Name : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_Name(string value)
        {
            Value           = value;
            // Parameter here holds display text with an HTML line break marker, not just the bare
            // key name as in the other classes.
            Parameter       = "name<br/>(optional)";
            Type            = "String";
            Functionality   = "You can give default names for devices.";            
        }
    }

    public class OzA_DeviceParameter_Pos : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_Pos()
        {
            Parameter       = "pos";                                                                  
            Type            = "Byte";                                                                 
            // Value holds the allowed range as text, 0-255 to match the Byte type, rather than a
            // real value, so this constructor takes no argument.
            Value           = "0-255";                                                                
            Functionality   = "Determines the position of the device on the ID list. Please make sure there are no other devices in the same position.";                     
        }
    }

    public class OzA_DeviceParameter_Type : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_Type(string value)
        {            
            Value           = value;
            Parameter       = "type";
            Type            = "String";
            Functionality   = "Determines the type of the device installed on the microcontroller.";
        }
    }

   

    public class OzA_DeviceParameter_Welcome : OzA_DeviceParameter
    {
        public OzA_DeviceParameter_Welcome()
        {
            // Same "c" key as OzA_DeviceParameter_C, but with the value fixed to "welcome" so it
            // needs no argument.
            Parameter       = "c";
            Type            = "String";
            Value           = "welcome";
            Functionality   = "Identifies the welcome message.";
        }
    }
}
